using System;
using UnityEngine;
using Battle1;
using Protocol;
using Units;

namespace Battle
{
    // The model of a stack on the arena: its scene object and the helpers that animate it, tied to the
    // stack of the battle logic (unitStackBase). Made by UnitsFactory.
    public class UnitStack
    {
        // The stack's data changed (count, health, effects); the form redraws its bar.
        public Action<uint>         updateStackData;

        // An animation of the stack started (true) or ended (false).
        public Action<uint, bool>   stackAnimationListener;

        public Arena                arena               { get; private set; }
        public GameObject           gameObj             { get; private set; }
        public UnitStackBase        unitStackBase       { get; set; }
        public UnitPlayer           player              { get; private set; }
        public UnitAnimationManager manager             { get; private set; }
        public ChainAbilityHelper   chainAbilityHelper  { get; private set; }

        public UnitStack(Arena arena, GameObject model)
        {
            this.arena = arena;
            gameObj = model;
            player = new UnitPlayer(this, model);
            manager = new UnitAnimationManager(this);
            chainAbilityHelper = new ChainAbilityHelper(this);
        }

        public UnitOutlineHelper unitOutlineHelper
        {
            get { return (gameObj == null) ? null : gameObj.GetComponent<UnitOutlineHelper>(); }
        }

        public uint id
        {
            get { return (unitStackBase == null) ? 0 : unitStackBase.id; }
        }

        public bool isDead
        {
            get { return unitStackBase == null || unitStackBase.isDead; }
        }

        public bool isPawn
        {
            get { return unitStackBase != null && unitStackBase.isPawn; }
        }

        public bool canStep
        {
            get { return unitStackBase != null && unitStackBase.canStep; }
        }

        public ObjectId owner
        {
            get { return (unitStackBase == null) ? ObjectId.invalidId : unitStackBase.owner; }
        }

        public ObjectId ownerObjId
        {
            get { return owner; }
        }

        public ObjectId controllerId
        {
            get { return (unitStackBase == null) ? ObjectId.invalidId : unitStackBase.controllerId; }
        }

        public SideType realSide
        {
            get { return (unitStackBase == null) ? SideType.NEUTRAL : unitStackBase.realSide; }
        }

        public Cell cell
        {
            get { return (unitStackBase == null || unitStackBase.cell == null) ? null : unitStackBase.cell.cellClient; }
        }

        // Tells the form that the data of the stack changed.
        public void notifyDataChanged()
        {
            if (updateStackData != null)
            {
                updateStackData(id);
            }
        }

        internal void notifyAnimation(bool start)
        {
            if (stackAnimationListener != null)
            {
                stackAnimationListener(id, start);
            }
        }

        // Puts the model on the stack's cell, turned the stack's way.
        public void syncPosition()
        {
            if (gameObj == null || unitStackBase == null || unitStackBase.cell == null)
            {
                return;
            }
            gameObj.transform.position = unitStackBase.cell.clientPos;
            if (unitStackBase.direction < Neighbors.MAX_VAL)
            {
                gameObj.transform.rotation = Geometry.dir2rotation(unitStackBase.direction);
            }
        }
    }
}
