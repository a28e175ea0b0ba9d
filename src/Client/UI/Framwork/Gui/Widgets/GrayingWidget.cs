/*
 * Darkens the scene while a graying widget is visible. A static counter shared by all instances
 * tracks how many are shown, and the global _Tone shader color and particle materials go to half
 * brightness. Forms and sibling widgets also get their Grayed flag set. OnUpdateState detects
 * visibility changes, and OnRelease undoes this instance's contribution.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common;
namespace Gui
{
    #region class GrayingWidget:AnchorWidget
    public class GrayingWidget : AnchorWidget
    {
        public const string TypeName = "graying";


        public GrayingWidget()
        {
            if( this.GetType() == typeof(GrayingWidget) )
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy( Widget theWidget )
        {
            base.Copy( theWidget );
            return this;
        }

        public override Widget Clone()
        {
            return new GrayingWidget().Copy( this );
        }

        /// <summary>
        /// Number of graying widgets currently counted as visible. Brightness returns to 1.0 only
        /// when the count drops to zero, so two visible widgets with one then hidden keep the scene
        /// dark.
        /// </summary>
        private static int nSceneGrayPower = 0;
        /// <summary>
        /// Whether this instance has added itself to the counter, so each show or hide is counted
        /// once.
        /// </summary>
        private bool bWasEnabled;

        public override void OnUpdateState()
        {
            if (Visible && !bWasEnabled)
            {
                UpdateColor(true);
                bWasEnabled = true;
            }
            if (!Visible && bWasEnabled)
            {
                UpdateColor(false);
                bWasEnabled = false;
            }

            base.OnUpdateState();
        }

        public override void OnRelease()
        {
            if (bWasEnabled)
            {
                UpdateColor(false);
            }
            base.OnRelease();
        }

        private void UpdateColor(bool bMakeDark)
        {
            nSceneGrayPower += bMakeDark ? 1 : -1;
            if (bMakeDark || (!bMakeDark && nSceneGrayPower == 0))
            {
                float bright = bMakeDark ? 0.5f : 1.0f;
                Shader.SetGlobalColor("_Tone", new Color(bright, bright, bright, 1.0f));

                ParticleRenderer[] particles = UnityEngine.Object.FindObjectsOfType(typeof(ParticleRenderer)) as ParticleRenderer[];
                int num = particles != null ? particles.Length : 0;
                for (int i = 0; i < num; i++)
                {
                    particles[i].material.SetColor("_Tone", new Color(bright, bright, bright, 1.0f));
                }
            }

            // The root is cast to Form, so it must be one. Every form before it in the manager's
            // list gets the same Grayed value. The sibling nodes starting at this widget's node
            // get the opposite value.
            Widget topLevelWidget = this.Root;
            topLevelWidget.Grayed = bMakeDark;
            //at the same time, we need to gray all the forms under the topLevelWidget
            LinkedListNode<FormData> pNode = Manager.Singleton.FindForm((Form)topLevelWidget).Previous;
            while (pNode != null)
            {
                pNode.Value.Form.Grayed = bMakeDark;
                pNode = pNode.Previous;
            }
             
            Widget parentWidget = this.Parent;
            if (parentWidget != null)
            {
                LinkedListNode<Widget> pChildNode = parentWidget.FindChild(this);
                while (pChildNode != null)
                {
                    pChildNode.Value.Grayed = !bMakeDark;
                    pChildNode = pChildNode.Next;
                }
            }

            
        }
    }
    #endregion
}
