/*
 * Client-side proxy for a remote battle object. Each public method first checks that the proxy has
 * not been destroyed, then packs its arguments into a byte-keyed dictionary and passes it to rCall
 * or rCallWithRet with a fixed method number. Calls that expect an answer also pass a typed
 * callback. processResponse later matches the answer by the same method number (3, 10, 16 or 19),
 * checks the runtime type of the value and invokes that callback. commit and the private
 * _applyChanges and _commitChanges send raw byte blocks under the numbers 225 and 226. Once
 * isDestroyed is set, every call method and response is dropped after logging.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Protocol;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Common;

namespace ZENRAVIA.Server.Battle
{
    public sealed class RBattleInstance : REntityBase
    {
        /// <summary>
        /// Identity constants returned as-is by the md5 and typeId overrides below, so changing
        /// either changes what this entity type reports about itself.
        /// </summary>
        public const string MD5 = "9cf054c62f49e7545d1c02737691acaa";
        public const int _typeId = -923402674;
        public override string md5 { get { return MD5; }}
        public override int typeId { get { return _typeId; }}
        /// <summary>
        /// Forwards network and pars unchanged to the base class; remoteEntityFactoryFunc at the
        /// end of the class builds instances through this constructor.
        /// </summary>
        public RBattleInstance(NetworkBase network, int[] pars) : base(network, pars) {}
        /// <summary>
        /// The finalizer calls _destroy when the garbage collector reclaims the proxy.
        /// </summary>
        ~RBattleInstance() { _destroy(); }
        /// <summary>
        /// Created lazily by the first commit and reused afterwards, so repeated commits allocate
        /// only one writer.
        /// </summary>
        private ManagedWriter _tinyWriter = null;
        private bool _applyChanges(NetworkBase network, byte[] data)
        {   bool readingDataErrors = true;
            return readingDataErrors;
        }
        /// <summary>
        /// The first call creates _tinyWriter and later calls clear it. Its byte data is then
        /// handed to _commitChanges, which sends it as method 225.
        /// </summary>
        public void commit()
        {
            // A destroyed proxy logs an error and returns before touching the writer, so nothing
            // is sent.
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            if(_tinyWriter == null) _tinyWriter = new ManagedWriter(); else _tinyWriter.Clear();
            _commitChanges(_tinyWriter.GetByteData());
        }
        private static readonly Logger _log = Logger.get(typeof(RBattleInstance));
 

        /// <summary>
        /// Callback signatures for the four calls that return a value. Each receives the decoded
        /// result plus a status, which processResponse in this class always passes as 0.
        /// </summary>
        public delegate void sendCreatedMessageCallbackFunc(bool result, int status);
        public delegate void autoBattleSwithRequestCallbackFunc(bool result, int status);
        public delegate void getBattleInitDataCallbackFunc(SharedTypes.BattleInitDataAnswer result, int status);
        public delegate void getBattleModeCallbackFunc(int result, int status);
        /// <summary>
        /// One-way calls use rCall: the first argument is the method number and the dictionary
        /// holds the arguments keyed by slot. Calls without parameters pass the shared
        /// RMethodParams.DictionaryEmpty instead of allocating a dictionary.
        /// </summary>
        public void abortFreezStepTimeRequest()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(0, RMethodParams.DictionaryEmpty);}
        /// <summary>
        /// The location list is turned into a byte array by StructSerializer before it is stored in
        /// slot 0.
        /// </summary>
        public void setRAILocationObjects(ListOfRLocations listOfLocations)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(1);data.Add(0, StructSerializer.toArray(ref listOfLocations));rCall(1, data);}
        public void autoBattlePingAnswer()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(2, RMethodParams.DictionaryEmpty);}
        /// <summary>
        /// rCallWithRet also passes this proxy and the callback; the boolean answer comes back
        /// through processResponse case 3.
        /// </summary>
        public void sendCreatedMessage(sendCreatedMessageCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCallWithRet(3, RMethodParams.DictionaryEmpty, this, callback);}
        /// <summary>
        /// The flag goes into slot 1, not slot 0; slot numbers are fixed per method, so they have
        /// to be kept as they are.
        /// </summary>
        public void changePredictionModeRequest(bool flag)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, flag);rCall(4, data);}
        /// <summary>
        /// unitId is sent as an int. Ids up to 2147483647 keep their value, while larger ones wrap:
        /// 4294967295 becomes -1.
        /// </summary>
        public void postponementStepRequest(uint unitId, bool usePrediction)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(1, (int)unitId);data.Add(2, usePrediction);rCall(5, data);}
        /// <summary>
        /// The id is sent as its value cast to long in slot 0, whereas onPlayerBanned puts the same
        /// kind of value in slot 1.
        /// </summary>
        public void onPlayerDisconnected(ObjectId objectId)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(1);data.Add(0, (long)objectId.value);rCall(6, data);}
        public void clienReadyBattle()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(7, RMethodParams.DictionaryEmpty);}
        /// <summary>
        /// All action calls share one layout: the serialized action struct goes in slot 0 and
        /// usePrediction in slot 1. They differ only in method number (8, 9, 17, 18 and 21).
        /// </summary>
        public void actionMovedAttack(BattleClientProtocol.ActionMovedAttack action, bool usePrediction)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(0, StructSerializer.toArray(ref action));data.Add(1, usePrediction);rCall(8, data);}
        public void actionUseSpell(BattleClientProtocol.ActionUseSpell action, bool usePrediction)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(0, StructSerializer.toArray(ref action));data.Add(1, usePrediction);rCall(9, data);}
        /// <summary>
        /// newState goes in slot 0, and the boolean answer is handled in processResponse case 10.
        /// </summary>
        public void autoBattleSwithRequest(bool newState, autoBattleSwithRequestCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(0, newState);rCallWithRet(10, data, this, callback);}
        public void escapeFromBattleRequest()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(11, RMethodParams.DictionaryEmpty);}
        public void pingAnswer()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(12, RMethodParams.DictionaryEmpty);}
        public void onPlayerBanned(ObjectId playerId)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, (long)playerId.value);rCall(13, data);}
        public void abortedWaitStartBtlRequest()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(14, RMethodParams.DictionaryEmpty);}
        /// <summary>
        /// The id list is serialized with ListSerializer into slot 1.
        /// </summary>
        public void setFriendListIds(List<ulong> ids)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, Network.Core.RClasses.ListSerializer.toArray(ids));rCall(15, data);}
        /// <summary>
        /// The connector object is serialized with RObjSerializer into slot 1; the
        /// BattleInitDataAnswer reply is decoded in processResponse case 16.
        /// </summary>
        public void getBattleInitData(ZENRAVIAClient.UnityClient.RIBattleClient connector, getBattleInitDataCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(2);data.Add(1, RObjSerializer.toArray(connector));rCallWithRet(16, data, this, callback);}
        public void actionMove(BattleClientProtocol.ActionMove actionMove, bool usePrediction)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(0, StructSerializer.toArray(ref actionMove));data.Add(1, usePrediction);rCall(17, data);}
        public void actionNotmovedAttack(BattleClientProtocol.ActionNotmovedAttack action, bool usePrediction)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(0, StructSerializer.toArray(ref action));data.Add(1, usePrediction);rCall(18, data);}
        /// <summary>
        /// Takes no arguments; the int reply arrives in processResponse case 19.
        /// </summary>
        public void getBattleMode(getBattleModeCallbackFunc callback){if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCallWithRet(19, RMethodParams.DictionaryEmpty, this, callback);}
        public void autoBattleEnabledConfirm()/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}rCall(20, RMethodParams.DictionaryEmpty);}
        public void actionUseFriendSpell(BattleClientProtocol.ActionUseFriendSpell action, bool usePrediction)/* : noRetValue*/{if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}Dictionary<byte, object> data = new Dictionary<byte, object>(3);data.Add(0, StructSerializer.toArray(ref action));data.Add(1, usePrediction);rCall(21, data);}

        /// <summary>
        /// Sends a raw byte block in slot 0 as method 226, next to _commitChanges, which uses 225.
        /// </summary>
        private void _applyChanges(byte[] data)
        {
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            Dictionary<byte, object> _d = new Dictionary<byte, object>(1);
            _d.Add(0, data);
            rCall(226, _d);
        }

        /// <summary>
        /// Used by commit: sends the writer's bytes in slot 0 as method 225, after its own
        /// destroyed check.
        /// </summary>
        private void _commitChanges(byte[] data)
        {
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            Dictionary<byte, object> _d = new Dictionary<byte, object>(1);
            _d.Add(0, data);
            rCall(225, _d);
        }

        /// <summary>
        /// Dispatches a reply by the methodId of the original call. A destroyed proxy drops the
        /// reply with only a debug log, unlike the call methods, which log an error.
        /// </summary>
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
        {
            if (isDestroyed){
                if(_log.IsDebugEnabled) _log.Debug("Object '"+this.ToString()+"' has been destroyed already");
                return;
            }
            switch(methodId)
            {
                // Each case follows the same steps. It casts the callback back to its delegate
                // type and skips it when its Target implements IMayCancelCallback and reports
                // isCancelCallback. It then checks retValue's runtime type and invokes the
                // callback with status 0.
                case 3:
                {
                    var _method_3 = (sendCreatedMessageCallbackFunc)callback;
                    var _cancelable3 = _method_3.Target as IMayCancelCallback;
                    if(_cancelable3 != null && _cancelable3.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_3.Target, _method_3.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    // The flag is true while the value reads correctly and false on a type
                    // mismatch. For example, a null retValue or a boxed int leaves result_3 false
                    // and sets the flag to false.
                    bool readingDataErrors3 = true;
                    bool result_3 = false;
                    if (retValue != null && (retValue is bool)) result_3 = (bool)retValue; else readingDataErrors3 = false;

                    if (readingDataErrors3)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_3.GetType().FullName, result_3);
                        _method_3.Invoke(result_3, 0);
                    }
                    // On a mismatch the code logs an error, reports responsedNode to
                    // network.onBadRCallProcessResponse and returns without invoking the callback.
                    if(!readingDataErrors3) { _log.ErrorA("Calling BattleInstance.sendCreatedMessage. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                case 10:
                {
                    var _method_10 = (autoBattleSwithRequestCallbackFunc)callback;
                    var _cancelable10 = _method_10.Target as IMayCancelCallback;
                    if(_cancelable10 != null && _cancelable10.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_10.Target, _method_10.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    // Same boolean reply handling as case 3, here for autoBattleSwithRequest.
                    bool readingDataErrors10 = true;
                    bool result_10 = false;
                    if (retValue != null && (retValue is bool)) result_10 = (bool)retValue; else readingDataErrors10 = false;

                    if (readingDataErrors10)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_10.GetType().FullName, result_10);
                        _method_10.Invoke(result_10, 0);
                    }
                    if(!readingDataErrors10) { _log.ErrorA("Calling BattleInstance.autoBattleSwithRequest. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                case 16:
                {
                    var _method_16 = (getBattleInitDataCallbackFunc)callback;
                    var _cancelable16 = _method_16.Target as IMayCancelCallback;
                    if(_cancelable16 != null && _cancelable16.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_16.Target, _method_16.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    bool readingDataErrors16 = true;
                    SharedTypes.BattleInitDataAnswer result_16 = null;
                    // The flag is set by StructDeserializer through its out parameter, so a byte[]
                    // that fails to decode counts as bad too. A reply that is not a byte[] fails
                    // before any decoding.
                    if (retValue != null && (retValue is byte[])) result_16 = StructDeserializer.fromArray<SharedTypes.BattleInitDataAnswer>(network, (byte[])retValue, out readingDataErrors16); else readingDataErrors16 = false;

                    if (readingDataErrors16)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_16.GetType().FullName, result_16);
                        _method_16.Invoke(result_16, 0);
                    }
                    if(!readingDataErrors16) { _log.ErrorA("Calling BattleInstance.getBattleInitData. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                case 19:
                {
                    var _method_19 = (getBattleModeCallbackFunc)callback;
                    var _cancelable19 = _method_19.Target as IMayCancelCallback;
                    if(_cancelable19 != null && _cancelable19.isCancelCallback){
                        if(_log.IsDebugEnabled) _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",_method_19.Target, _method_19.Method, methodId, ObjToLogText.Get(retValue));
                        break;
                    }

                    bool readingDataErrors19 = true;
                    int result_19 = 0;
                    // Only a boxed int passes; a boxed long or short fails the is-int check and is
                    // reported as a bad response.
                    if (retValue != null && (retValue is int)) result_19 = (int)retValue; else readingDataErrors19 = false;

                    if (readingDataErrors19)
                    {
                        if(_log.IsDebugEnabled) _log.Debug("Invoking callback of type '{0}', value='{1}'", _method_19.GetType().FullName, result_19);
                        _method_19.Invoke(result_19, 0);
                    }
                    if(!readingDataErrors19) { _log.ErrorA("Calling BattleInstance.getBattleMode. Unexpected type of data in processResponce"); network.onBadRCallProcessResponse(responsedNode); return; }
                    break;
                }
                // Any other methodId, including the numbers used by one-way rCall methods, is
                // logged and reported as a bad response.
                default:
                    _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                    network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }

		/// <summary>
		/// Builds a fresh proxy from network and pars. There is no destroyed check here because the
		/// object is new.
		/// </summary>
		public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars){
			var res = new RBattleInstance(network, pars);
			return res;
		}
    }
}
