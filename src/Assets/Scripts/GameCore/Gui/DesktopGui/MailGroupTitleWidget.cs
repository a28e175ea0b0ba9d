/*
 * Shows the title bar of a mail group, with a title text and an accept button. The Title and
 * acceptButtonText setters store their text and call updateData. updateData writes nothing until
 * OnAddedToParent sets bInited, so text assigned before attaching is kept and applied then. The
 * listener, visibility and enabled accessors forward to the accept button and do nothing while it
 * is unbound.
 */
using UnityEngine;

namespace Gui
{
public class MailGroupTitleWidget : CustomWidget
{
	public const string TypeName = "MailGroupTitleWidget";

	[ BindWidget("title")] protected RichTextWidget _titleTextWidget;
	[ BindWidget("acceptButton")] protected ButtonExWidget _acceptButton;
	
	private bool bInited;
	private string _titleText = string.Empty;
	private string _acceptButtonText = string.Empty;
	
	protected Logic.LogicSession _session = GameCore.getSession();
	
	public ButtonListener acceptButonListener
	{
		set 
		{
			if(_acceptButton != null)
				_acceptButton.Listener += value;
		}
	}
	
	public bool acceptButonVisible
	{
		get{return _acceptButton != null ? _acceptButton.Visible : false;}
		set 
		{
			if(_acceptButton != null)
				_acceptButton.Visible = value;
		}
	}
	
	public bool acceptButonEnabled
	{
		get{return _acceptButton != null ? _acceptButton.Enabled : false;}
		set 
		{
			if(_acceptButton != null)
				_acceptButton.Enabled = value;
		}
	}

	public string Title
	{
		set 
		{ 
			_titleText = value;
			updateData();
		}
	}
	
	public string acceptButtonText
	{
		set 
		{ 
			_acceptButtonText = value;
			updateData();
		}
	}

	public MailGroupTitleWidget()
	{
		// Reset runs here only when the object is exactly this type, not a subclass.
		if(this.GetType() == typeof(MailGroupTitleWidget))
			Reset();
	}
	
	public override string GetTypeName()
	{
		return TypeName;
	}
	
	public override void OnAddedToParent()
	{
		base.OnAddedToParent();
		bInited = true;
		// The accept button is hidden on every attach, so callers must set acceptButonVisible
		// after adding the widget.
		_acceptButton.Visible = false;
		updateData();
	}
	
	public void updateData()
	{
		if(!bInited)
			return;
		_titleTextWidget.Format(_titleText);
		_acceptButton.Format(_acceptButtonText);
	}
}

}
