/*
 * Client-side proxy for a remote neighbour-manager entity. It looks up lists of
 * SimpleHeroDescription by client id, hero id or social-network id, and sets a friendship
 * auto-reject flag. Each lookup converts its list to an array, sends it under key 1 with its own
 * method id (0, 1 or 2) and passes along its typed callback. processResponse later switches on
 * that id, decodes the list and invokes the callback with status 0. setAutoRejectFrienshipRequests
 * uses rCall with id 3 and registers no callback. As in the other proxies here, a destroyed object
 * neither sends calls nor handles replies.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Protocol;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Common;

namespace ZENRAVIA.Server.Location.Neighbours
{
    public sealed class RINeighbourManager : REntityBase
    {
        public const string MD5 = "20a68ba11f1da820e39b2a66c9310379";
        public const int _typeId = -1584683488;
        public override string md5 { get { return MD5; }}
        public override int typeId { get { return _typeId; }}
        public RINeighbourManager(NetworkBase network, int[] pars) : base(network, pars) {}
        ~RINeighbourManager() { _destroy(); }
        private ManagedWriter _tinyWriter = null;
        private bool _applyChanges(NetworkBase network, byte[] data)
        {   bool readingDataErrors = true;
            return readingDataErrors;
        }
        public void commit()
        {
            // Nothing is added to the writer, so commit sends an empty payload under id 225.
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            if(_tinyWriter == null) _tinyWriter = new ManagedWriter(); else _tinyWriter.Clear();
            _commitChanges(_tinyWriter.GetByteData());
        }
        private static readonly Logger _log = Logger.get(typeof(RINeighbourManager));
 

        /// <summary>
        /// The three callbacks share one signature but are distinct delegate types. processResponse
        /// casts to the exact type for each id, so each case must name the delegate type that its
        /// sending method takes.
        /// </summary>
        public delegate void getInfoByClientIdCallbackFunc(List<Protocol.SimpleHeroDescription> result, int status);
        public delegate void getInfoByHeroIdCallbackFunc(List<Protocol.SimpleHeroDescription> result, int status);
        public delegate void getInfoBySocNetworkIdsCallbackFunc(List<Protocol.SimpleHeroDescription> result, int status);
        /// <summary>
        /// The client ids are converted by ListSerializer.toArray and sent under key 1 with id 0.
        /// The reply is handled by processResponse case 0.
        /// </summary>
        public void getInfoByClientId(List<uint> clientIds, getInfoByClientIdCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, Network.Core.RClasses.ListSerializer.toArray(clientIds));rCallWithRet(0, data, this, callback);}
        /// <summary>
        /// Same pattern with hero ids and id 1, answered by case 1.
        /// </summary>
        public void getInfoByHeroId(List<ulong> heroIds, getInfoByHeroIdCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, Network.Core.RClasses.ListSerializer.toArray(heroIds));rCallWithRet(1, data, this, callback);}
        /// <summary>
        /// Same pattern with social-network id strings and id 2, answered by case 2.
        /// </summary>
        public void getInfoBySocNetworkIds(List<string> socNetworkIds, getInfoBySocNetworkIdsCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, Network.Core.RClasses.ListSerializer.toArray(socNetworkIds));rCallWithRet(2, data, this, callback);}
        /// <summary>
        /// rCall takes no callback, and processResponse has no case 3, so any reply arriving with
        /// that id would be logged and reported as bad.
        /// </summary>
        public void setAutoRejectFrienshipRequests(bool autoReject)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, autoReject);rCall(3, data);}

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

        /// <summary>
        /// Each case checks for cancellation, then decodes, then either invokes its callback or
        /// reports the node as bad. The three cases differ only in delegate type and log text.
        /// </summary>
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
                    var _method_0 = (getInfoByClientIdCallbackFunc)callback;
                    var _cancelable0 = _method_0.Target as IMayCancelCallback;
                    // A cancelled target skips the reply before decoding, so a malformed reply to
                    // a cancelled call is not reported as bad.
                    if(_cancelable0 != null && _cancelable0.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_0.Target, _method_0.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    // True means the read succeeded. It is cleared when retValue is null or not a
                    // byte array, or when fromArray_IDataStruct reports a failed read.
                    bool readingDataErrors0 = true;
                    List<Protocol.SimpleHeroDescription> result_0 = null;
                    if (retValue != null && (retValue is byte[])) result_0 = ListDeserializer.fromArray_IDataStruct<Protocol.SimpleHeroDescription>(network, (byte[])retValue, out readingDataErrors0); else readingDataErrors0 = false;

                    if (readingDataErrors0)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_0.GetType().FullName, result_0);
                        _method_0.Invoke(result_0, 0);
                    }
                    // On a failed read the callback is never invoked, and return skips the break.
                    // The caller hears nothing back; the failure shows only in the log and through
                    // onBadRCallProcessResponse.
                    if(!readingDataErrors0) { _log.ErrorA("Calling NeighbourManager.getInfoByClientId. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                case 1:
                {
                    var _method_1 = (getInfoByHeroIdCallbackFunc)callback;
                    var _cancelable1 = _method_1.Target as IMayCancelCallback;
                    if(_cancelable1 != null && _cancelable1.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_1.Target, _method_1.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    bool readingDataErrors1 = true;
                    List<Protocol.SimpleHeroDescription> result_1 = null;
                    if (retValue != null && (retValue is byte[])) result_1 = ListDeserializer.fromArray_IDataStruct<Protocol.SimpleHeroDescription>(network, (byte[])retValue, out readingDataErrors1); else readingDataErrors1 = false;

                    if (readingDataErrors1)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_1.GetType().FullName, result_1);
                        _method_1.Invoke(result_1, 0);
                    }
                    // Failure handling matches case 0: no callback, a log entry and a bad-response
                    // report.
                    if(!readingDataErrors1) { _log.ErrorA("Calling NeighbourManager.getInfoByHeroId. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                case 2:
                {
                    var _method_2 = (getInfoBySocNetworkIdsCallbackFunc)callback;
                    var _cancelable2 = _method_2.Target as IMayCancelCallback;
                    if(_cancelable2 != null && _cancelable2.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_2.Target, _method_2.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    bool readingDataErrors2 = true;
                    List<Protocol.SimpleHeroDescription> result_2 = null;
                    // Decoding is identical in all three cases, because each lookup returns the
                    // same List<SimpleHeroDescription> shape.
                    if (retValue != null && (retValue is byte[])) result_2 = ListDeserializer.fromArray_IDataStruct<Protocol.SimpleHeroDescription>(network, (byte[])retValue, out readingDataErrors2); else readingDataErrors2 = false;

                    if (readingDataErrors2)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_2.GetType().FullName, result_2);
                        _method_2.Invoke(result_2, 0);
                    }
                    if(!readingDataErrors2) { _log.ErrorA("Calling NeighbourManager.getInfoBySocNetworkIds. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                // Any other id, including 3 from setAutoRejectFrienshipRequests, ends up here.
                default:
                    _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                    network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }

		/// <summary>
		/// Builds a new proxy from the network and the int parameters given to the base
		/// constructor. It returns REntityBase, matching the factories of the other proxies here.
		/// </summary>
		public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars){
			var res = new RINeighbourManager(network, pars);
			return res;
		}
    }
}
