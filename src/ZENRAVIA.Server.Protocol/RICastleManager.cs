/*
 * Client-side proxy for a remote castle-manager entity. onGetBoosterCooldownContext packs its two
 * arguments into a byte-keyed dictionary and sends them with method id 0. When the reply arrives,
 * processResponse decodes it into a BoosterContextResult and hands it to the stored callback with
 * status 0. commit and the private change helpers send raw byte payloads under the fixed ids 225
 * and 226. Once the object is destroyed, outgoing calls and incoming responses are both dropped,
 * so a callback registered before destruction is never invoked.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Protocol;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Common;

namespace ZENRAVIA.Server.Location.CastleManager
{
    public sealed class RICastleManager : REntityBase
    {
        public const string MD5 = "dd807492729229790ddcd1f6264c1343";
        public const int _typeId = -1837858595;
        public override string md5 { get { return MD5; }}
        public override int typeId { get { return _typeId; }}
        public RICastleManager(NetworkBase network, int[] pars) : base(network, pars) {}
        ~RICastleManager() { _destroy(); }
        private ManagedWriter _tinyWriter = null;
        private bool _applyChanges(NetworkBase network, byte[] data)
        {   bool readingDataErrors = true;
            return readingDataErrors;
        }
        public void commit()
        {
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            // The writer is created on the first commit and cleared on later ones, so one buffer
            // is reused. Nothing is added to it here, so the committed payload carries no fields.
            if(_tinyWriter == null) _tinyWriter = new ManagedWriter(); else _tinyWriter.Clear();
            _commitChanges(_tinyWriter.GetByteData());
        }
        private static readonly Logger _log = Logger.get(typeof(RICastleManager));
 

        public delegate void onGetBoosterCooldownContextCallbackFunc(SharedTypes.BoosterContextResult result, int status);
        /// <summary>
        /// The arguments go under keys 1 and 2, and the delegate travels with the call.
        /// processResponse case 0 casts it back to onGetBoosterCooldownContextCallbackFunc, so id 0
        /// and that case must stay paired. On a destroyed proxy the call is only logged.
        /// </summary>
        public void onGetBoosterCooldownContext(int boosterOperation, int structureId, onGetBoosterCooldownContextCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(1, boosterOperation);data.Add(2, structureId);rCallWithRet(0, data, this, callback);}

        private void _applyChanges(byte[] data)
        {
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            Dictionary<byte, object> _d = new Dictionary<byte, object>(1);
            _d.Add(0, data);
            rCall(226, _d);
        }

        private void _commitChanges(byte[] data)
        {
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            Dictionary<byte, object> _d = new Dictionary<byte, object>(1);
            _d.Add(0, data);
            rCall(225, _d);
        }

        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
        {
            if (isDestroyed){
                if(_log.IsDebugEnabled) _log.Debug("Object '"+this.ToString()+"' has been destroyed already");
                return;
            }
            switch(methodId)
            {
                case 0:
                {
                    var _method_0 = (onGetBoosterCooldownContextCallbackFunc)callback;
                    var _cancelable0 = _method_0.Target as IMayCancelCallback;
                    // A callback whose target reports isCancelCallback is skipped before decoding.
                    // Even a malformed reply is then neither decoded nor reported as bad.
                    if(_cancelable0 != null && _cancelable0.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_0.Target, _method_0.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    // True means the read succeeded. It becomes false when retValue is null or not
                    // a byte array, or when the deserializer reports a failed read.
                    bool readingDataErrors0 = true;
                    SharedTypes.BoosterContextResult result_0 = null;
                    if (retValue != null && (retValue is byte[])) result_0 = StructDeserializer.fromArray<SharedTypes.BoosterContextResult>(network, (byte[])retValue, out readingDataErrors0); else readingDataErrors0 = false;

                    if (readingDataErrors0)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_0.GetType().FullName, result_0);
                        _method_0.Invoke(result_0, 0);
                    }
                    // On failure the callback is not invoked at all, so the caller gets neither a
                    // result nor a non-zero status. The node is reported through
                    // onBadRCallProcessResponse instead.
                    if(!readingDataErrors0) { _log.ErrorA("Calling CastleManager.onGetBoosterCooldownContext. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                default:
                    _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                    network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }

		/// <summary>
		/// Builds a new proxy from the network and the int parameters given to the base
		/// constructor. It returns REntityBase, the same signature the other proxy types here use
		/// for their factories.
		/// </summary>
		public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars){
			var res = new RICastleManager(network, pars);
			return res;
		}
    }
}
