/*
 * Shows an information dialog with a title, text, one of a fixed set of background images and a
 * mode-dependent set of buttons, then reports which button closed it. A caller activates it with
 * show and then calls an init overload. Init must come after activation, because OnActivate
 * records the image center that init uses to place the picture. Each init stores the mode, sets
 * button visibility from it, sets the image and registers one click callback; the other callback
 * is cleared. Every closing path deactivates the form first and then calls whichever callback is
 * set, trying the plain one before the form one.
 */
using Common.Logger;
using Common;
using Geom2d;
using Graphics;
using UnityEngine;

namespace Gui {
  public

  sealed class InfoMessageForm : Form {
    /// <summary>
    /// Joined with an entry of _images to build the ImageId.
    /// </summary>
    const string _resFolder = "textures/interface/InfoMessageForm/";
    public const string TypeName = "InfoMessageForm";
    OnButtonClicked _onButtonClickedCallback = null;
    OnButtonClickedForm _onButtonClickedFormCallback = null;
    onCreateCustomButtonsPanel _onCreateCustomButtonsCallback = null;
    /// <summary>
    /// Set only by the sharing init overload; published when the share button is clicked and a
    /// social network API is present.
    /// </summary>
    SharingInfo _sharingInfo = null;
    static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (InfoMessageForm));
    /// <summary>
    /// Panel returned by the custom-buttons factory; it receives the session's GUI state updates
    /// through updateGUIState.
    /// </summary>
    InfoMessageCustomButtons _iCustomButtons = null;
    DialogMode _dialogMode = DialogMode.Unknown;
    
    public enum DialogMode {
      Unknown = -1,
      OkOnly = 0,
      YesNo = 1,
      CustomButtons = 2,
      NoButtons = 3,
      NoAllButtons = 4,
      Sharing = 5
    };

    public enum InfoButton {
      YES,
      NO,
      CustomClose,
      /// <summary>
      /// These names are aliases of YES, so a caller comparing against any of them gets the same
      /// result.
      /// </summary>
      Yes = YES, IB_YES = YES, Button1 = YES, Param2 = YES
    };

    public delegate void OnButtonClicked(InfoButton button);

    public delegate void OnButtonClickedForm(InfoButton button, InfoMessageForm form);

    public delegate InfoMessageCustomButtons onCreateCustomButtonsPanel(Widget parentWidget);
  
    /// <summary>
    /// The non-negative values index _images, so Princess selects the first entry and GoldAnvil the
    /// fifth; Unknown clears the image instead.
    /// </summary>
    public enum BackType {
      Unknown = -1,
      Princess = 0,
      Experience,
      Money,
      MetalAnvil,
      GoldAnvil,
    };
    
    /// <summary>
    /// Must keep the same order and length as BackType's non-negative members, since
    /// _setMessageImage indexes it with (int)type.
    /// </summary>
    static string[] _images = new string[] {
      "princess",
      "experience",
      "treasures",
      "metal_anvil",
      "gold_anvil",
    };

    [BindWidget("infoImage")]
    ImageWidget _infoImage = null;

    [BindWidget("title")]
    RichTextWidget _titleText = null;

    [BindWidget("text")]
    RichTextWidget _infoText = null;

    [BindWidget("globalCloseBtn")]
    ButtonWidget _closeFormBtn = null;

    [BindWidget("closeButton")]
    ButtonExWidget _closeButton = null;

    [BindWidget("yesButton")]
    ButtonExWidget _yesButton = null;

    [BindWidget("noButton")]
    ButtonExWidget _noButton = null;

    [BindWidget("customButtonsPanel")]
    Widget _customButtonsPanel = null;
    
    [BindWidget("BR_share")]
    ButtonWidget mShareButton = null;
    
    public InfoMessageForm() {
      if (GetType() == typeof(InfoMessageForm)) {
        Reset();
      }
    }
  
    public override string GetTypeName() {
      return TypeName;
    }
  
    public static InfoMessageForm show() {
      // The as cast yields null if the form registered under that name is not an InfoMessageForm.
      return Manager.Singleton.ActivateForm(TypeName, true) as InfoMessageForm;
    }

    public static InfoMessageForm show(string name) {
      return Manager.Singleton.ActivateForm(name, true) as InfoMessageForm;
    }
    
    /// <summary>
    /// Captured at activation and used by _setMessageImage as the point the resized image is
    /// centered on.
    /// </summary>
    Geom2d.Vector IMAGE_CENTER;
    public override void OnActivate() {
      base.OnActivate();
      // The session may be absent; OnDeactivate removes the same handler under the same check.
      if (GameCore.getSession() != null) {
        GameCore.getSession().updatingGuiState += updateGUIState;
      }
      IMAGE_CENTER = _infoImage.Position;
    }
    
    public override void OnDeactivate() {
      base.OnDeactivate();
      if (GameCore.getSession() != null) {
        GameCore.getSession().updatingGuiState -= updateGUIState;
      }
    }
    
    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
      base.OnButtonEvent(theButton, theEvent, theParam);

      switch (theEvent) {
      // In CustomButtons mode only the global close button is handled here; the panel's own
      // buttons are expected to end the dialog through customClose.
      case ButtonEvent.Click: {
        if (theButton == mShareButton) {
          // The form is already deactivated when the callbacks run.
          close();
          var socialNetworkApi = GameCore.getSocialNetworkApi();
          if (socialNetworkApi != null && _sharingInfo != null) {
            socialNetworkApi.Publish(_sharingInfo);
          }
          if (_onButtonClickedCallback != null) {
            _onButtonClickedCallback(InfoButton.CustomClose);
          } else if (_onButtonClickedFormCallback != null) {
            _onButtonClickedFormCallback(InfoButton.CustomClose, this);
          }
        } else if (_dialogMode != DialogMode.CustomButtons || _closeFormBtn == theButton) {
          close();
          // Any handled click other than the no button counts as YES. In YesNo mode the global
          // close button counts as NO, while in OkOnly mode it counts as YES.
          InfoButton result = InfoButton.YES;
          if (_noButton == theButton
              || (_closeFormBtn == theButton && _dialogMode == DialogMode.YesNo)) {
            result = InfoButton.NO;
          }
          if (_onButtonClickedCallback != null) {
            _onButtonClickedCallback(result);
          } else if (_onButtonClickedFormCallback != null) {
            _onButtonClickedFormCallback(result, this);
          }
        }
      }
        break;
      default:
        break;
      }
    }

    /// <summary>
    /// Any key closes the dialog. YesNo mode reports NO and every other mode reports YES, including
    /// CustomButtons, which does not report CustomClose here.
    /// </summary>
    public override void KeyDown(KeyCode key) {
      close();
      InfoButton result = _dialogMode == DialogMode.YesNo
        ? InfoButton.NO : InfoButton.YES;
      if (_onButtonClickedCallback != null) {
        _onButtonClickedCallback(result);
      } else if (_onButtonClickedFormCallback != null) {
        _onButtonClickedFormCallback(result, this);
      }
    }

    /// <summary>
    /// Returns the yes button only in YesNo mode; in every other mode, OkOnly included, it returns
    /// null.
    /// </summary>
    public ButtonWidget getOkButton() {
      ButtonWidget result = null;
      if (_dialogMode == DialogMode.YesNo) {
        return _yesButton;
      }
      return result;
    }
    
    public void init(DialogMode dialogMode, BackType type, OnButtonClicked onButtonClickedCallback
      , onCreateCustomButtonsPanel onCreateCustomButtonsCallback = null) {
      _dialogMode = dialogMode;
      _initButtons();
      _setMessageImage(type);
      _onButtonClickedCallback = onButtonClickedCallback;
      _onButtonClickedFormCallback = null;
      _onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
      _tryCreateCustomButtons();
    }

    public void init(DialogMode dialogMode, BackType type
      , OnButtonClickedForm onButtonClickedFormCallback
      , onCreateCustomButtonsPanel onCreateCustomButtonsCallback) {
      _dialogMode = dialogMode;
      _initButtons();
      _setMessageImage(type);
      _onButtonClickedCallback = null;
      _onButtonClickedFormCallback = onButtonClickedFormCallback;
      _onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
      _tryCreateCustomButtons();
    }

    public void init(DialogMode dialogMode, BackType type
      , OnButtonClickedForm onButtonClickedFormCallback
      , onCreateCustomButtonsPanel onCreateCustomButtonsCallback
      , SharingInfo info) {
      // Sets the share button label from the network's icon, using a dedicated text key when the
      // sharing is explicit.
      var socialNetworkApi = GameCore.getSocialNetworkApi();
      if (socialNetworkApi != null) {
        if (info.isExplicit) {
          mShareButton.Text = TextManager.Singleton.ParseAndFormat("AD_Award_Apply_Text_Explicit", socialNetworkApi.GetIcon());
        } else {
          mShareButton.Format(socialNetworkApi.GetIcon());
        }
      }
      
      _sharingInfo = info;
      // The mode has to be stored before _initButtons and _tryCreateCustomButtons, because both
      // read it.
      _dialogMode = dialogMode;
      _initButtons();
      _setMessageImage(type);
      _onButtonClickedCallback = null;
      _onButtonClickedFormCallback = onButtonClickedFormCallback;
      _onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
      _tryCreateCustomButtons();
    }

    /// <summary>
    /// Builds the custom panel only when the mode, factory and panel widget are all present, then
    /// hands the result this form.
    /// </summary>
    void _tryCreateCustomButtons() {
      if (_dialogMode != DialogMode.CustomButtons) {
        return;
      }
      if (_onCreateCustomButtonsCallback == null) {
        return;
      }
      if (_customButtonsPanel == null) {
        return;
      }
      _iCustomButtons = _onCreateCustomButtonsCallback(_customButtonsPanel);
      if (_iCustomButtons != null) {
        _iCustomButtons.bindCustom(this);
      }
    }

    /// <summary>
    /// Calls outside CustomButtons mode are ignored and leave the form open.
    /// </summary>
    public void customClose() {
      if (_dialogMode == DialogMode.CustomButtons) {
        close();
        if (_onButtonClickedCallback != null) {
          _onButtonClickedCallback(InfoButton.CustomClose);
        } else if (_onButtonClickedFormCallback != null) {
          _onButtonClickedFormCallback(InfoButton.CustomClose, this);
        }
      }
    }
          
    public void setTitle(params object[] list) {
      // A null or empty argument list leaves the current title unchanged.
      if (_titleText == null || list == null || list.Length == 0) {
        return;
      }
      _titleText.Format(list);
    }

    public void setText(params object[] list) {
      if (_infoText == null || list == null || list.Length == 0) {
        return;
      }
      _infoText.Format(list);
    }

    internal void setSimpleText(string _simpleText) {
      // Passes the plain string through the IMF_SimpleTextTmpl template rather than formatting it
      // directly.
      _infoText.Format("IMF_SimpleTextTmpl", _simpleText);
    }

    /// <summary>
    /// Visibility by mode: the global close button shows in every mode except NoAllButtons. On top
    /// of that, Sharing adds the share button, OkOnly the close button, YesNo the yes and no
    /// buttons, and CustomButtons the panel. NoButtons shows only the global close button.
    /// </summary>
    void _initButtons() {
      if (mShareButton != null) {
        mShareButton.Visible = _dialogMode == DialogMode.Sharing;
      }
      if (_closeFormBtn != null) {
        _closeFormBtn.Visible = _dialogMode != DialogMode.NoAllButtons;
      }
      if (_closeButton != null) {
        if (_dialogMode == DialogMode.NoAllButtons) {
          _closeButton.Visible = false;
        } else {
          _closeButton.Visible = _dialogMode == DialogMode.OkOnly;
        }
      }
      if (_yesButton != null) {
        _yesButton.Visible = _dialogMode == DialogMode.YesNo;
      }
      if (_noButton != null) {
        _noButton.Visible = _dialogMode == DialogMode.YesNo;
      }
      if (_customButtonsPanel != null) {
        _customButtonsPanel.Visible = _dialogMode == DialogMode.CustomButtons;
      }
    }

    public void close() {
      Manager.Singleton.DeactivateForm(this);
    }
    
    public void updateGUIState() {
      updateCustomButtons();
    }

    void updateCustomButtons() {
      if (_iCustomButtons != null) {
        _iCustomButtons.updateGUIState();
      }
    }

    /// <summary>
    /// Sizes the widget to the image's rect and offsets it by half that size. For example, with a
    /// center of (200,150) and an image of 100x60, the position becomes (150,120).
    /// </summary>
    void _setMessageImage(BackType type) {
      if (_infoImage == null) {
        return;
      }
      if (type == BackType.Unknown) {
        _infoImage.ImageId = string.Empty;
        return;
      }

      // An out-of-range type is logged and leaves the previous image in place.
      if (_images.Length <= (int)type) {
        _log.Error("Inkorrect Image back type {0}", type);
        return;
      }

      string imageId = _resFolder + _images[(int)type];
      _infoImage.ImageId = imageId;
      Image image = _infoImage.Image;
      Size backSize = new Size(image.Rect.Width, image.Rect.Height);
      _infoImage.Size = backSize;
      Vector pos = new Vector(IMAGE_CENTER.X - backSize.Width/2,
                              IMAGE_CENTER.Y - backSize.Height/2);
      _infoImage.Position = pos;
    }
  }
}
