/*
 * Routes chat-server calls, identified by a method id and positional parameters, to the
 * IChatClient methods of one target object. The base class reads each argument with its typed
 * helpers: _param for plain values, _robj for a remote object reference, _struct for a structure.
 * The type id and md5 come from RIChatClient, so the receiving side declares the same identity as
 * the sending side.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using ZENRAVIA.Server.ChatServer;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// Local dispatcher of IChatClient: turns the RCALLs (and BATCH_RCALLs) that a chat server makes through RIChatClient
    /// (same method ids, parameters decoded as RIChatClient encodes them) into the calls of the chat client
    /// </summary>
    public sealed class LIChatClient : LEntityBase
    {
        /// <summary>
        /// Kept typed here so _call can invoke IChatClient members directly; the base constructor
        /// receives the same object.
        /// </summary>
        private readonly IChatClient _target;

        public LIChatClient(IChatClient target)
            : base(target, typeof(IChatClient))
        {
            _target = target;
        }

        public override int typeId
        {
            get { return RIChatClient._typeId; }
        }

        public override string md5
        {
            get { return RIChatClient.MD5; }
        }

        /// <summary>
        /// Parameter keys are argument positions starting at 0, so a case's argument order must
        /// match the order the sender writes; reordering a case breaks calls from the server.
        /// </summary>
        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            // Left null in every case below, since none of these calls produce a value for the
            // caller.
            result = null;
            switch (methodId)
            {
                case 0:
                    _target.setChatRoom(
                        _param<byte>(pars, 0),
                        _param<long>(pars, 1),
                        _robj<ZENRAVIA.Server.ChatServer.RIChatRoomForClient>(pars, 2));
                    return true;
                case 1:
                    _target.onMegaphoneMsg(
                        _param<int>(pars, 0),
                        _param<string>(pars, 1),
                        _param<string>(pars, 2),
                        _param<string>(pars, 3));
                    return true;
                case 2:
                    _target.onChatMsg(
                        _param<byte>(pars, 0),
                        _param<long>(pars, 1),
                        _param<byte[]>(pars, 2));
                    return true;
                case 3:
                    _target.onMegaphoneEvent(_struct<SharedTypes.MegaphoneEvent>(pars, 0));
                    return true;
                case 4:
                    _target.setPrivateChatRoomParams(_struct<PrivateChatParams>(pars, 0));
                    return true;
                default:
                    // Returns false for an id with no case, so the base class can treat the call
                    // as not handled.
                    return false;
            }
        }
    }
}
