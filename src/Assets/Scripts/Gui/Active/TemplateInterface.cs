/*
 * Declares the listener delegates for controller, fly text, particle emitter and store unit
 * widgets. It also defines the controller attribute range and the event and translocation state
 * enums. Fly text listeners receive a float ratio alongside the event.
 */
using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	// Listeners
	//-----------------------------------------------------------------------------
	public delegate void ControllerListener(ControllerWidget theWidget,	ControllerEvent theEvent);
	public delegate void FlyTextListener(FlyTextWidget theWidget, FlyTextEvent theEvent, float theRatio);
    public delegate void ParticleEmitterListener(ParticleEmitterWidget theWidget, ParticleEmitterEvent theEvent);
	public delegate void StoreUnitListener(StoreUnitWidget theWidget, StoreUnitWidget.StoreUnitEvent theEvent);
	//-----------------------------------------------------------------------------
	// Attributes
	//-----------------------------------------------------------------------------
	public enum ControllerWidgetAttributes	
	{
		/// <summary>
		/// Controller attributes continue after image attributes: begin equals
		/// ImageWidgetAttributes.end, which is 4, so prefab is 4 and end is 5.
		/// </summary>
		begin	= ImageWidgetAttributes.end,
		prefab	= begin,
		end
	}
    //-----------------------------------------------------------------------------
	// Events
	//-----------------------------------------------------------------------------
	public enum ControllerEvent
	{
		Changed	= 0,
		Start, Stop, Release
	}
	//-----------------------------------------------------------------------------
	public enum FlyTextEvent
	{
		Start = 0,
		Update,
		Stop
	}
	//-----------------------------------------------------------------------------
	public enum ParticleEmitterEvent
	{
		Start= 0,
		Stop,
		Release
	}
	//-----------------------------------------------------------------------------
	public enum TranslocateStates
	{
		/// <summary>
		/// Values start at 1, so a default zero TranslocateStates matches no named state.
		/// </summary>
		Showed	= 0x01,
		Hided	= 0x02,
		Showing	= 0x03,
		Hiding	= 0x04
	}
}  // namespace Gui
