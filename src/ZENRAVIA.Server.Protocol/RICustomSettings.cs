/*
 * Client-side proxy for a remote custom-settings entity whose committed state is the clientFlags
 * list. commit serializes that list into a reused writer and sends the bytes with method id 225.
 * The proxy offers no calls with return values, so processResponse has no method cases and treats
 * any reply as bad.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Protocol;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Common;

namespace ZENRAVIA.Server.Location
{
    public sealed class RICustomSettings : REntityBase
    {
        public const string MD5 = "404b1325d4bbd97e070a1a68431021ce";
        public const int _typeId = 622021440;
        public override string md5 { get { return MD5; }}
        public override int typeId { get { return _typeId; }}
        public RICustomSettings(NetworkBase network, int[] pars) : base(network, pars) {}
        ~RICustomSettings() { _destroy(); }
        private ManagedWriter _tinyWriter = null;
        private bool _applyChanges(NetworkBase network, byte[] data)
        {   bool readingDataErrors = true;
            return readingDataErrors;
        }
        /// <summary>The hero's custom flags (HeroDescription.clientFlags), written whole by commit().</summary>
        public List<SharedTypes.ClientFlag> clientFlags = new List<SharedTypes.ClientFlag>();
        public void commit()
        {
            // On a destroyed proxy commit only logs, so later changes to clientFlags are never
            // sent.
            if(isDestroyed){ _log.ErrorA("Object '"+this.ToString()+"' has been destroyed already"); return;}
            // The writer is created on the first commit and cleared afterwards, so each commit
            // sends the current list and nothing left over from earlier commits.
            if(_tinyWriter == null) _tinyWriter = new ManagedWriter(); else _tinyWriter.Clear();
            _tinyWriter.Add(ref clientFlags);
            _commitChanges(_tinyWriter.GetByteData());
        }
        private static readonly Logger _log = Logger.get(typeof(RICustomSettings));
 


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
                // Every reply lands here: it is logged with its id, the node is reported through
                // onBadRCallProcessResponse, and no callback is invoked.
                default:
                    _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                    network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }

		public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars){
			var res = new RICustomSettings(network, pars);
			return res;
		}
    }
}
