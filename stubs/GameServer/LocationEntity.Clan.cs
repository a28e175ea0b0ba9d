// Stand-in for the game's servers: the clan calls of AILocation. Each checks the player's right by the client's own
// rule (ClanDescription.checkPermission: the ClanPermission masks of the leader, the officers and the soldiers) and
// the clan rules of data/rpg_params.xml, answers a ClanActionErrorCode as the client's forms read it, and sends the
// clan anew to its members that are online. Creating and renaming a clan and buying clan points are purchases
// (trade contexts of LocationEntity.Trade.cs) at the prices of the mall's lots of clan_createItemId,
// clan_renameItemId and clan_itemIdBuyPoints.
using System;
using System.Collections.Generic;
using Loot;
using Network.Core.RClasses;
using Newtonsoft.Json;
using SharedTypes.GlobalImpacts;
using SharedTypes;
using Action = SharedTypes.ClanDescription.ClanAction;
using MemberType = SharedTypes.ClanDescription.ClanMember.MemberType;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callClan(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            done = true;
            switch (methodId)
            {
                case 15:
                    result = _rank("increaseToALeader", Action.IncreaseToALeader, u64(pars, 1));
                    return;
                case 53:
                    result = _rank("increaseToAOfficer", Action.IncreaseToAOfficer, u64(pars, 1));
                    return;
                case 32:
                    result = _rank("decreaseToASolder", Action.DecreaseToASolder, u64(pars, 1));
                    return;
                case 71:
                    result = _rank("kickClanMember", Action.KickClanMember, u64(pars, 1));
                    return;
                case 56:
                    result = _leaveClan();
                    return;
                case 27:
                    result = _dissolveClan();
                    return;
                case 19:
                    result = _changeMsgOfTheDay(text(pars, 1));
                    return;
                case 22:
                    result = encode(_createClanContext(text(pars, 1), text(pars, 2)));
                    return;
                case 58:
                    result = encode(_renameClanContext(text(pars, 1), text(pars, 2)));
                    return;
                case 35:
                    result = _activateClanAura();
                    return;
                case 46:
                    result = _donateItems(_structList<DonateItemData>(pars, 1));
                    return;
                case 29:
                    result = encode(_buyClanPointsContext(i32(pars, 1)));
                    return;
                case 44:
                    result = encode(_clanTop());
                    return;
                case 60:
                    result = encode(_clanInfo());
                    return;
                case 17:
                    result = encode(_clanHeroNames());
                    return;
                case 47:
                    result = _inviteIntoClan(u64(pars, 1));
                    return;
                case 18:
                    result = _answerClanInvite(u64(pars, 1), u64(pars, 2));
                    return;
                default:
                    done = false;
                    return;
            }
        }

        private Clans clans
        {
            get { return world.clans; }
        }

        /// <summary>The player's clan and whether his rank gives him the right (under players.sync).</summary>
        private ClanActionErrorCode _may(Action action, out ClanDescription clan)
        {
            clan = clans.ofHero(player.heroId);
            if (clan == null)
            {
                return ClanActionErrorCode.PlayerClanNotFound;
            }
            return clan.checkPermission(action, player.heroId) ? ClanActionErrorCode.Ok : ClanActionErrorCode.AccessDenied;
        }

        /// <summary>Sends their clan anew to these heroes that are online (the clan itself or none).</summary>
        private void _sendClanTo(IEnumerable<ulong> heroIds)
        {
            foreach (ulong heroId in heroIds)
            {
                PlayerState hero = players.byHeroId(heroId);
                if (hero != null && hero.connection != null)
                {
                    hero.connection.sendClan();
                }
            }
        }

        private static List<ulong> _heroesOf(ClanDescription clan)
        {
            return clan.members.ConvertAll(m => m.heroId);
        }

        private object _answer(string method, string args, ClanActionErrorCode code, string what)
        {
            log(method, args, "=> " + code + (string.IsNullOrEmpty(what) ? string.Empty : ": " + what));
            return (int)code;
        }

        /// <summary>A change of the player's clan, its refusal (Ok: done) and what was done for the log.</summary>
        private delegate ClanActionErrorCode ClanChange(ClanDescription clan, ref string what);

        /// <summary>
        /// A clan action that the player's rank must give him the right of: the change is made under players.sync, and
        /// the members (those of before the change) are sent their clan anew.
        /// </summary>
        private object _act(string method, string args, Action action, ClanChange change)
        {
            ClanDescription clan;
            List<ulong> told = null;
            string what = string.Empty;
            ClanActionErrorCode code;
            lock (players.sync)
            {
                code = _may(action, out clan);
                if (code == ClanActionErrorCode.Ok)
                {
                    List<ulong> members = _heroesOf(clan);
                    code = change(clan, ref what);
                    told = code == ClanActionErrorCode.Ok ? members : null;
                }
            }
            object result = _answer(method, args, code, what);
            if (told != null)
            {
                _sendClanTo(told);
            }
            return result;
        }

        /// <summary>A stored event of the clans part for a hero, if he is online.</summary>
        private void _tell(PlayerState hero, EVENT_MESSAGE_TYPES type, Network.Core.BinSaver.IDataStruct data)
        {
            if (hero != null && hero.connection != null)
            {
                connection.deliver(hero, type, data, false);
            }
        }

        // ---- members and ranks

        /// <summary>A rank change or a kick of another member, by the leader's rights.</summary>
        private object _rank(string method, Action action, ulong targetHeroId)
        {
            PlayerState target = players.byHeroId(targetHeroId);
            string name = target != null ? target.name : targetHeroId.ToString();
            return _act(method, targetHeroId.ToString(), action, (ClanDescription clan, ref string what) =>
            {
                ClanDescription.ClanMember member = clan.findMember(targetHeroId);
                if (member == null || targetHeroId == player.heroId)
                {
                    return ClanActionErrorCode.PlayerNotFound;
                }
                if (clan.isLeader(targetHeroId))
                {
                    return ClanActionErrorCode.CantKickClanLeader;
                }
                switch (action)
                {
                    case Action.IncreaseToALeader:
                        clan.leaderHeroId = member.heroId;
                        clan.leaderClientId = member.clientId;
                        member.memberType = MemberType.OFFICER;
                        what = name + " leads the clan";
                        break;
                    case Action.IncreaseToAOfficer:
                        member.memberType = MemberType.OFFICER;
                        what = name + " is an officer";
                        break;
                    case Action.DecreaseToASolder:
                        member.memberType = MemberType.SOLDIER;
                        what = name + " is a soldier";
                        break;
                    default:
                        clan.members.Remove(member);
                        what = name + " is expelled";
                        _tell(target, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_MEMBER_KICK, new StringDataStruct(clan.name));
                        break;
                }
                return ClanActionErrorCode.Ok;
            });
        }

        /// <summary>The player leaves; a leader hands the clan to the officer (else the member) with the most points, or dissolves it alone.</summary>
        private object _leaveClan()
        {
            return _act("leaveClan", string.Empty, Action.LeaveClan, (ClanDescription clan, ref string what) =>
            {
                clan.members.Remove(clan.findMember(player.heroId));
                what = "left " + clan.name;
                if (clan.members.Count == 0)
                {
                    clans.all.Remove(clan);
                    what += ", which is no more";
                }
                else if (clan.isLeader(player.heroId))
                {
                    List<ClanDescription.ClanMember> heirs = new List<ClanDescription.ClanMember>(clan.members);
                    heirs.Sort((a, b) => a.memberType != b.memberType ? b.memberType.CompareTo(a.memberType) : b.points.CompareTo(a.points));
                    clan.leaderHeroId = heirs[0].heroId;
                    clan.leaderClientId = heirs[0].clientId;
                    heirs[0].memberType = MemberType.OFFICER;
                    what += ", led now by hero " + heirs[0].heroId;
                }
                return ClanActionErrorCode.Ok;
            });
        }

        private object _dissolveClan()
        {
            return _act("dissolveClan", string.Empty, Action.DissolveClan, (ClanDescription clan, ref string what) =>
            {
                clans.all.Remove(clan);
                foreach (ClanDescription.ClanMember member in clan.members)
                {
                    PlayerState hero = players.byHeroId(member.heroId);
                    if (hero != player)
                    {
                        _tell(hero, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_DISSOLVE, new StringDataStruct(clan.name));
                    }
                }
                what = clan.name + " is no more";
                return ClanActionErrorCode.Ok;
            });
        }

        // ---- names and the message of the day

        private object _changeMsgOfTheDay(string message)
        {
            return _act("changeMsgOfTheDay", "\"" + message + "\"", Action.ChangeMsgOfTheDay, (ClanDescription clan, ref string what) =>
            {
                if (!CheckClanSymbols.checkMsgOfTheDay(message))
                {
                    what = "not a message of the day by CheckClanSymbols";
                    return ClanActionErrorCode.UnknownError;
                }
                clan.msgOfTheDay = message ?? string.Empty;
                return ClanActionErrorCode.Ok;
            });
        }

        /// <summary>Whether the names may name a clan (other than the one renamed): the symbols and lengths, then the names taken.</summary>
        private ClanActionErrorCode _checkNames(string fullName, string shortName, bool isNew, ClanDescription renamed)
        {
            if (string.IsNullOrEmpty(fullName) && string.IsNullOrEmpty(shortName) || isNew && (string.IsNullOrEmpty(fullName) || string.IsNullOrEmpty(shortName)))
            {
                return ClanActionErrorCode.EmptyClanName;
            }
            if (!CheckClanSymbols.checkClanNames(fullName, shortName, isNew))
            {
                return ClanActionErrorCode.UnknownError;
            }
            if (clans.withName(fullName, null, renamed) != null)
            {
                return ClanActionErrorCode.FullNameAlreadyExist;
            }
            return clans.withName(null, shortName, renamed) != null ? ClanActionErrorCode.ShortNameAlreadyExist : ClanActionErrorCode.Ok;
        }

        /// <summary>A trade context for a clan of these names, led by the player, at the price of the mall's lot of clan_createItemId.</summary>
        private ClanTradeContext _createClanContext(string fullName, string shortName)
        {
            ClanTradeContext answer = new ClanTradeContext();
            TradeOffer offer = null;
            PlayerState p = player;
            lock (players.sync)
            {
                if (clans.ofHero(p.heroId) != null)
                {
                    answer.errorCode = ClanActionErrorCode.PlayerAlreadyHaveClan;
                }
                else if (p.level < world.coefficients.clan_minPlayerLevel)
                {
                    answer.errorCode = ClanActionErrorCode.MinPlayerLevelLimit;
                }
                else
                {
                    answer.errorCode = _checkNames(fullName, shortName, true, null);
                }
            }
            if (answer.errorCode == ClanActionErrorCode.Ok)
            {
                offer = mallOffer(world.coefficients.clan_createItemId, int.MinValue);
                if (offer == null)
                {
                    answer.errorCode = ClanActionErrorCode.UnknownError;
                }
            }
            if (offer != null)
            {
                offer.what = "the clan \"" + fullName + "\" [" + shortName + "]";
                offer.apply = count =>
                {
                    if (clans.ofHero(p.heroId) == null && _checkNames(fullName, shortName, true, null) == ClanActionErrorCode.Ok)
                    {
                        clans.create(p, fullName, shortName);
                        // the clan before the purchase's result, which the clan window answers by showing it
                        connection.sendClanNow();
                    }
                };
                answer.tradeContext = openTrade(offer);
            }
            log("getCreateClanTradeContext", "\"" + fullName + "\", \"" + shortName + "\"", "=> " + answer.errorCode
                + (offer != null ? " \"" + answer.tradeContext + "\" (" + offer.price + " " + offer.currency + ")" : string.Empty));
            return answer;
        }

        /// <summary>A trade context for new names of the player's clan (an empty name stays as it is), at the price of clan_renameItemId.</summary>
        private ClanTradeContext _renameClanContext(string fullName, string shortName)
        {
            ClanTradeContext answer = new ClanTradeContext();
            TradeOffer offer = null;
            ClanDescription clan;
            lock (players.sync)
            {
                answer.errorCode = _may(Action.RenameClan, out clan);
                if (answer.errorCode == ClanActionErrorCode.Ok)
                {
                    answer.errorCode = _checkNames(fullName, shortName, false, clan);
                }
            }
            if (answer.errorCode == ClanActionErrorCode.Ok)
            {
                offer = mallOffer(world.coefficients.clan_renameItemId, int.MinValue);
                if (offer == null)
                {
                    answer.errorCode = ClanActionErrorCode.UnknownError;
                }
            }
            if (offer != null)
            {
                offer.what = "the names \"" + fullName + "\" [" + shortName + "] of " + clan.name;
                offer.apply = count =>
                {
                    if (_checkNames(fullName, shortName, false, clan) == ClanActionErrorCode.Ok)
                    {
                        clan.name = string.IsNullOrEmpty(fullName) ? clan.name : fullName;
                        clan.chevron = string.IsNullOrEmpty(shortName) ? clan.chevron : shortName;
                    }
                };
                offer.notify = () => _sendClanTo(_heroesOf(clan));
                answer.tradeContext = openTrade(offer);
            }
            log("getRenameClanTradeContext", "\"" + fullName + "\", \"" + shortName + "\"", "=> " + answer.errorCode
                + (offer != null ? " \"" + answer.tradeContext + "\" (" + offer.price + " " + offer.currency + ")" : string.Empty));
            return answer;
        }

        // ---- aura and points

        /// <summary>The aura of the clan's level (its licence, for the licence's time), paid with the level's cost in clan points.</summary>
        private object _activateClanAura()
        {
            return _act("activateClanAura", string.Empty, Action.ActivateClanAura, (ClanDescription clan, ref string what) =>
            {
                int now = GameConnection.unixTime();
                SharedTypes.ClanLevelTable.Entry level = world.coefficients.clanLevelTable.getDataByLevel(clans.levelOf(clan));
                ItemDesc license = world.items.getItemDefaults(level.licenseItemId);
                GlobalImpactDescription impact = license != null && (short)(license.value >> 16) == world.clanAura.globalImpactId
                    ? world.clanAura.createImpact(license.value) : null;
                if (clan.auraIsActivated(now))
                {
                    return ClanActionErrorCode.AuraAlreadyActivated;
                }
                if (clan.points < level.cost)
                {
                    what = "the aura costs " + level.cost + " points, the clan has " + clan.points;
                    return ClanActionErrorCode.NotEnoughPoints;
                }
                if (impact == null)
                {
                    what = "no clan aura licence for the clan's level";
                    return ClanActionErrorCode.UnknownError;
                }
                clan.points -= level.cost;
                clan.auraData = new ClanLicenseActivateData(level.licenseItemId, now, impact.expDateTime);
                foreach (ClanDescription.ClanMember member in clan.members)
                {
                    // the aura is a buff of each member's hero
                    PlayerState hero = players.byHeroId(member.heroId);
                    if (hero != null && hero.connection != null)
                    {
                        hero.connection.later(0, hero.connection.sendHeroDescription);
                    }
                }
                what = "licence " + level.licenseItemId + " until " + impact.expDateTime + " for " + level.cost + " points";
                return ClanActionErrorCode.Ok;
            });
        }

        /// <summary>Equipment from the bag (at most clan_maxDonateItemsCount) for clan points (DonateItemData.calcItemPointsCost).</summary>
        private object _donateItems(List<DonateItemData> donated)
        {
            string args = string.Join(", ", donated.ConvertAll(d => d.itemId + "x" + d.count));
            return _act("donateItems", args, Action.DonateItems, (ClanDescription clan, ref string what) =>
            {
                long points = 0;
                uint count = 0;
                foreach (DonateItemData d in donated)
                {
                    int itemPoints;
                    ItemDesc desc = world.items.getItemDefaults(d.itemId);
                    InventoryItemDescription stack = player.inventory.items.Find(i => i.itemId == d.itemId && !i.wearing);
                    if (desc == null || desc.category != ItemDecl.ItemCategories.Equipment || stack == null || stack.count < d.count
                        || !DonateItemData.calcItemPointsCost(d, out itemPoints))
                    {
                        what = "no " + d.count + " equipment " + d.itemId + " worth points in the bag";
                        return ClanActionErrorCode.UnknownError;
                    }
                    points += itemPoints;
                    count += d.count;
                }
                if (count == 0 || count > world.coefficients.clan_maxDonateItemsCount)
                {
                    what = count + " items: 1 to " + world.coefficients.clan_maxDonateItemsCount + " may be given";
                    return ClanActionErrorCode.UnknownError;
                }
                foreach (DonateItemData d in donated)
                {
                    player.takeItem(d.itemId, d.count);
                }
                clans.addPoints(clan, player.heroId, points);
                connection.sendHeroDescription();
                what = count + " items for " + points + " points, the clan has " + clan.points;
                return ClanActionErrorCode.Ok;
            });
        }

        /// <summary>A trade context for itemsCount items of clan_itemIdBuyPoints, each worth its value in clan points.</summary>
        private ClanTradeContext _buyClanPointsContext(int itemsCount)
        {
            ClanTradeContext answer = new ClanTradeContext();
            ClanDescription clan;
            TradeOffer offer = null;
            PlayerState p = player;
            uint itemId = world.coefficients.clan_itemIdBuyPoints;
            ItemDesc desc = world.items.getItemDefaults(itemId);
            lock (players.sync)
            {
                answer.errorCode = _may(Action.BuyClanPoints, out clan);
            }
            if (answer.errorCode == ClanActionErrorCode.Ok)
            {
                offer = itemsCount > 0 && desc != null ? mallOffer(itemId, int.MinValue) : null;
                answer.errorCode = offer != null ? ClanActionErrorCode.Ok : ClanActionErrorCode.UnknownError;
            }
            if (offer != null)
            {
                offer.what = desc.value + " clan points each";
                offer.apply = count => clans.addPoints(clan, p.heroId, count * (long)desc.value);
                offer.notify = () =>
                {
                    _sendClanTo(_heroesOf(clan));
                    BuyClanPointsData data = new BuyClanPointsData { clanId = clan.clanId, itemsCount = (uint)itemsCount, points = itemsCount * (long)desc.value };
                    connection.deliver(p, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BUY_CLAN_POINTS, data, false);
                };
                answer.tradeContext = openTrade(offer);
            }
            log("getBuyClanPointsTradeContext", itemsCount.ToString(), "=> " + answer.errorCode
                + (offer != null ? " \"" + answer.tradeContext + "\" (" + offer.price + " " + offer.currency + " each)" : string.Empty));
            return answer;
        }

        // ---- what the clans show

        /// <summary>The clans by rating (clan_topSize of them), and the place of the player's clan.</summary>
        private ClanTop _clanTop()
        {
            ClanTop top = new ClanTop();
            lock (players.sync)
            {
                List<ClanDescription> rated = new List<ClanDescription>(clans.all);
                rated.Sort((a, b) => b.rating.CompareTo(a.rating));
                ClanDescription own = clans.ofHero(player.heroId);
                top.selfClanPlaceInTheTop = own != null ? rated.IndexOf(own) + 1 : 0;
                foreach (ClanDescription clan in rated.GetRange(0, Math.Min(rated.Count, world.coefficients.clan_topSize)))
                {
                    ClanTop.Data data = new ClanTop.Data { fullName = clan.name, shortName = clan.chevron, points = (uint)Math.Max(0, clan.points) };
                    SubchallengeProgress progress = clans.progressOf(clan);
                    top.ids.Add(clan.clanId.ToString());
                    top.ratings.Add(clan.rating);
                    top.data.Add(Convert.ToBase64String(StructSerializer.toArray(ref data)));
                    top.subchallengeProgress.Add(progress != null ? JsonConvert.SerializeObject(progress) : string.Empty);
                }
            }
            log("getClanTop", string.Empty, "=> " + top.ids.Count + " clans, the player's at place " + top.selfClanPlaceInTheTop);
            return top;
        }

        private ClanInfo _clanInfo()
        {
            ClanInfo info = new ClanInfo();
            lock (players.sync)
            {
                ClanDescription clan;
                if (_may(Action.GetClanInfo, out clan) == ClanActionErrorCode.Ok)
                {
                    info.clanId = clan.clanId;
                    info.fullName = clan.name;
                    info.shortName = clan.chevron;
                    info.points = (uint)Math.Max(0, clan.points);
                    info.membersCount = (uint)clan.members.Count;
                    info.rating = clan.rating;
                }
            }
            log("getClanInfo", string.Empty, "=> " + (info.clanId != 0 ? info.fullName : "no clan"));
            return info;
        }

        /// <summary>The names of the heroes of the player's clan and of those who won in its challenge.</summary>
        private ClanHeroNames _clanHeroNames()
        {
            ClanHeroNames names = new ClanHeroNames();
            lock (players.sync)
            {
                ClanDescription clan = clans.ofHero(player.heroId);
                List<ulong> heroes = clan != null ? _heroesOf(clan) : new List<ulong>();
                if (clan != null && clan.challengeProgress != null && clan.challengeProgress.subchallenges != null)
                {
                    foreach (ClanDescription.ChallengeProgress.Subchallenge part in clan.challengeProgress.subchallenges)
                    {
                        heroes.AddRange(part.playerWins != null ? part.playerWins.ConvertAll(w => w.heroId) : new List<ulong>());
                    }
                }
                foreach (ulong heroId in heroes)
                {
                    PlayerState hero = players.byHeroId(heroId);
                    if (hero != null && !names.list.Exists(n => n.heroId == heroId))
                    {
                        names.list.Add(new ClanHeroNames.Name { heroId = heroId, heroName = hero.name });
                    }
                }
            }
            log("getClanHeroNames", string.Empty, "=> " + names.list.Count + " names");
            return names;
        }

        // ---- invitations

        /// <summary>
        /// Invites a hero into the player's clan. A hero of the server answers at once (he joins when he may); a player
        /// gets the invitation (MESSAGE_TYPE_INVITE_CLAN) if he is online.
        /// </summary>
        private object _inviteIntoClan(ulong targetHeroId)
        {
            ClanDescription clan;
            PlayerState target = players.byHeroId(targetHeroId);
            InviteClanData sent = null;
            List<ulong> told = null;
            string what = string.Empty;
            ClanActionErrorCode code;
            lock (players.sync)
            {
                DateTime now = DateTime.UtcNow;
                player.clanInvitesSent.RemoveAll(t => (now - t).TotalSeconds > world.coefficients.clan_inviteRequestTimeout);
                code = _may(Action.InviteInClan, out clan);
                if (code != ClanActionErrorCode.Ok)
                {
                }
                else if (target == null || target == player)
                {
                    code = ClanActionErrorCode.PlayerNotFound;
                }
                else if (target.level < world.coefficients.clan_minPlayerLevel)
                {
                    code = ClanActionErrorCode.MinPlayerLevelLimit;
                }
                else if (clans.ofHero(target.heroId) != null)
                {
                    code = ClanActionErrorCode.PlayerAlreadyHaveClan;
                }
                else if (clan.members.Count >= clans.maxMembers)
                {
                    code = ClanActionErrorCode.ClanFull;
                }
                else if (player.clanInvitesSent.Count >= world.coefficients.clan_inviteCountPerTimeout)
                {
                    code = ClanActionErrorCode.LimitClanRequestInvite;
                }
                else
                {
                    player.clanInvitesSent.Add(now);
                    if (target.isNpc)
                    {
                        clans.addMember(clan, target, MemberType.SOLDIER);
                        told = _heroesOf(clan);
                        what = target.name + " (a hero of the server) joined " + clan.name;
                    }
                    else if (target.connection != null)
                    {
                        sent = target.connection.invite(clan, player);
                        what = target.name + " is invited";
                    }
                    else
                    {
                        what = target.name + " is offline: the invitation is lost";
                    }
                }
            }
            object result = _answer("inviteClanRequest", targetHeroId.ToString(), code, what);
            if (sent != null)
            {
                connection.deliver(target, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_CLAN, sent, false);
            }
            if (told != null)
            {
                _sendClanTo(told);
            }
            return result;
        }

        /// <summary>The player takes an invitation that he got (clan_inviteAnswerTimeout seconds to answer) and joins as a soldier.</summary>
        private object _answerClanInvite(ulong clanId, ulong inviterHeroId)
        {
            ClanDescription clan = null;
            List<ulong> told = null;
            ClanActionErrorCode code = ClanActionErrorCode.Ok;
            lock (players.sync)
            {
                ClanInvite invite = player.clanInvites.Find(i => i.data.clanId == clanId && i.data.heroId == inviterHeroId);
                player.clanInvites.Remove(invite);
                clan = clans.byId(clanId);
                if (invite == null)
                {
                    code = ClanActionErrorCode.InviteRequestNotFound;
                }
                else if ((DateTime.UtcNow - invite.time).TotalSeconds > world.coefficients.clan_inviteAnswerTimeout)
                {
                    code = ClanActionErrorCode.InviteRequestTimeout;
                }
                else if (clans.ofHero(player.heroId) != null)
                {
                    code = ClanActionErrorCode.PlayerAlreadyHaveClan;
                }
                else if (clan == null)
                {
                    code = ClanActionErrorCode.PlayerClanNotFound;
                }
                else if (clan.members.Count >= clans.maxMembers)
                {
                    code = ClanActionErrorCode.ClanFull;
                }
                else
                {
                    clans.addMember(clan, player, MemberType.SOLDIER);
                    told = _heroesOf(clan);
                }
            }
            object result = _answer("inviteClanAnswer", clanId + ", " + inviterHeroId, code, told != null ? "joined " + clan.name : string.Empty);
            if (told != null)
            {
                _sendClanTo(told);
            }
            return result;
        }
    }
}
