/*
 * Cancels application quit while a game is running and confirmation is still required, and shows a
 * yes/no dialog instead. Answering Yes clears the requirement and calls quit again, and this time
 * the quit goes through.
 */
using System;
using UnityEngine;
using Gui;

public class QuitManager : MonoBehaviour
{
  private static bool _confirmationShown = false;
  static InfoMessageForm form;

  private void OnApplicationQuit()
  {
    if (GameCore.isGameStarted && _confirmRequired)
    {
      Application.CancelQuit();
      
      // Any dialog that is already open is closed first, so only one confirmation is visible.
      if (_confirmationShown)
      {
        form.close();
      }

      form = InfoMessageForm.show();
      form.setTitle("PMP_Tooltip_Exit");
      form.setText("MT_PlayerIsExitGameConfirm");
      InfoMessageForm.DialogMode dialogMode = InfoMessageForm.DialogMode.YesNo;
      InfoMessageForm.BackType backtype = InfoMessageForm.BackType.Princess;
      form.init(dialogMode, backtype, OnButtonClicked, null);
      _confirmationShown = true;
    }
  }

  private void OnButtonClicked(InfoMessageForm.InfoButton button)
  {    
    _confirmationShown = false;
    if (button == InfoMessageForm.InfoButton.Yes)
    {
      // The flag is cleared before calling quit, so the quit handler that this call triggers lets
      // it proceed.
      _confirmRequired = false;
      Application.Quit();
    }
  }

  private static bool _confirmRequired = true;

  /// <summary>
  /// Runs the action only when no quit confirmation would be needed; otherwise the action is
  /// dropped.
  /// </summary>
  public static void TryDo(Action action)
  {
    if (GameCore.isGameStarted && _confirmRequired)
      return;
    action();
  }

  public static void switchOff()
  {
    _confirmRequired = false;
  }
}
