/*
 * Describes what the battle client receives at battle start: arena names, players, mobs, pawn
 * owners with their armies, obstacles, tutorial flags, PvP limits and mode settings. Each class
 * implements IDataStruct, and its serialize hands every field to the saver by ref in a fixed
 * order. Adding, removing or moving a field therefore changes the wire layout for both ends.
 * Enum-typed properties are backed by int fields, and it is the int that is serialized. PawnInfo
 * and PawnOwner also provide copy constructors that rebuild a pawn's army list.
 */
using System.Collections.Generic;
using SharedTypes;
using Network.Core.BinSaver;
using BattleLogic1;
using Battle1;

namespace BattleClientProtocol
{
    /// <summary>
    /// Marks an obstacle on one cell, or on a cell and its neighbor, together with the passability
    /// each cell had before it. A neghborCellId of -1 means there is no second cell.
    /// </summary>
    public class DynamicObstacles : IDataStruct
    {
        public int             cellId                 = -1;
        public int             neghborCellId          = -1;
        public string          obstaclePrefabName     = string.Empty;
        private int            _prevPassabilityStateCell    = 3;
        private int            _prevPassabilityStateNeghbor = 3;

        /// <summary>
        /// Passability is stored as an int so serialize can pass the field by ref; the property
        /// only casts.
        /// </summary>
        public Passability prevPassabilityStateCell
        {
            get { return (Passability)_prevPassabilityStateCell; }
            set { _prevPassabilityStateCell = (int)value; }
        } 

        public Passability prevPassabilityStateNeghbor
        {
            get { return (Passability)_prevPassabilityStateNeghbor; }
            set { _prevPassabilityStateNeghbor = (int)value; }
        } 

        public DynamicObstacles()
        {}

        public DynamicObstacles(int cellId, int neghborCellId, string obstaclePrefabName, Passability prevPassabilityStateCell, Passability prevPassabilityStateNeghbor)
        {
            this.cellId              = cellId;
            this.neghborCellId       = neghborCellId;
            this.obstaclePrefabName  = obstaclePrefabName;
            this.prevPassabilityStateCell    = prevPassabilityStateCell; 
            this.prevPassabilityStateNeghbor = prevPassabilityStateNeghbor; 
        }

        public DynamicObstacles(int cellId, string obstaclePrefabName, Passability prevPassabilityState)
        {
            this.cellId              = cellId;
            this.neghborCellId       = -1;
            this.obstaclePrefabName  = obstaclePrefabName;
            this.prevPassabilityStateCell    = prevPassabilityState; 
            // The single-cell form has no neighbor, so the neighbor's previous state is set to
            // PASS_FOR_NOBODY.
            this.prevPassabilityStateNeghbor = Passability.PASS_FOR_NOBODY; 
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref cellId);
            saver.Add(ref neghborCellId);
            saver.Add(ref obstaclePrefabName);
            saver.Add(ref _prevPassabilityStateCell);
            saver.Add(ref _prevPassabilityStateNeghbor);
        }
    }

    public class PawnInfo : IDataStruct
    {
        /// <summary>
        /// One overridden pawn stat as a type and value. The type is stored as an int for
        /// serialization.
        /// </summary>
        public struct ChangedParam : IDataStruct
        {
            public enum ParamType
            {
                NotSet,
                Health,
                Damage_Min,
                Damage_Max,
                Attack,
                Defence
            }

            private int _paramType;
            
            public ParamType    paramType
            { 
                get { return (ParamType)_paramType; }
                set { _paramType = (int)value; }
            }

            public int      value;

            public ChangedParam(ParamType type, int val)
            {
                _paramType  = (int)type;
                value       = val;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref _paramType);
                saver.Add(ref value);
            }
        }

        public int                      cellId          = -1;
        public uint                     creatureId      = uint.MaxValue;
        public string                   aPvpPrefabName;
        /// <summary>
        /// Null when the pawn has no stat overrides, as set by the two-argument constructor.
        /// </summary>
        public List<ChangedParam>       changedParamsList;

        private int                    _aPvpDir         = 6;
        private int                    _structureType   = -1;

        public Neighbors    aPvpDir
        {
            get { return (Neighbors)_aPvpDir; }
            set { _aPvpDir = (int)value; }
        }

        public CastleStructureType      structureType
        {
            get { return (CastleStructureType)_structureType; }
            set { _structureType = (int)value; }
        }

        public int upgradeLevel;

        public PawnInfo(){}
        public PawnInfo(int cellId, uint creatureId, string aPvpPawnPrefab, 
            int aPvpHp, int aPvpDamageMin, int aPvpDamageMax, Neighbors dir, CastleStructureType structureType, int upgradeLevel)
        {
            this.cellId         = cellId;
            this.aPvpPrefabName = aPvpPawnPrefab;
            this.creatureId     = creatureId;
            this.aPvpDir        = dir;
            // Always holds Health, Damage_Min and Damage_Max in that order. Attack and Defence are
            // never added by this constructor.
            this.changedParamsList  = new List<ChangedParam>();
            this.changedParamsList.Add( new ChangedParam( ChangedParam.ParamType.Health,     aPvpHp ) );
            this.changedParamsList.Add( new ChangedParam( ChangedParam.ParamType.Damage_Min, aPvpDamageMin ) );
            this.changedParamsList.Add( new ChangedParam( ChangedParam.ParamType.Damage_Max, aPvpDamageMax ) );
            this.structureType  = structureType;
            this.upgradeLevel   = upgradeLevel;
        }

        /// <summary>
        /// A pawn with only a cell and creature: no prefab, no stat overrides, direction MAX_VAL
        /// and structure type Unknown.
        /// </summary>
        public PawnInfo(int cellId, uint creatureId)
        {
            this.cellId         = cellId;
            this.aPvpPrefabName = null;
            this.creatureId     = creatureId;
            this.aPvpDir        = Neighbors.MAX_VAL;
            this.changedParamsList = null;
            this.structureType  = CastleStructureType.Unknown;
            this.upgradeLevel   = 0;
        }

        public PawnInfo(PawnInfo inf)
        {
            this.cellId         = inf.cellId;
            this.aPvpPrefabName = inf.aPvpPrefabName;
            this.creatureId     = inf.creatureId;
            this.aPvpDir        = inf.aPvpDir;
            // The list goes through Copy.getListCopyStruct rather than being assigned, so the
            // source's list reference is not reused here.
            this.changedParamsList = Copy.Copy.getListCopyStruct(inf.changedParamsList);
            this.structureType  = inf.structureType;
            this.upgradeLevel   = inf.upgradeLevel;
        }

        /// <summary>
        /// Reads the fields in the same order serialize writes them; the two methods must change
        /// together.
        /// </summary>
        public void serializeIOS(Network.Core.BinSaver.Reader reader)
        {
            reader.Add(ref cellId);
            reader.Add(ref aPvpPrefabName);
            reader.Add(ref creatureId);
            reader.Add(ref _aPvpDir);
            reader.Add(ref changedParamsList);
            reader.Add(ref _structureType);
            reader.Add(ref upgradeLevel);
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref cellId);
            saver.Add(ref aPvpPrefabName);
            saver.Add(ref creatureId);
            saver.Add(ref _aPvpDir);
            saver.Add(ref changedParamsList);
            saver.Add(ref _structureType);
            saver.Add(ref upgradeLevel);
        }
    }

    public class PawnOwner : IDataStruct
    {
        /// <summary>
        /// objectId itself is not serialized; only its value field is.
        /// </summary>
        public Protocol.ObjectId        objectId   = Protocol.ObjectId.invalidId;
        public List<PawnInfo>           army;
        private int                     _side      = 3;

        public uint                     leadership = 1;
        public string                   pawnAvatar;
        public string                   pawnName;
        public uint                     pawnLevel;

        public Battle1.SideType side
        {
            get { return (Battle1.SideType)_side; } 
            set { _side = (int)value; }
        }

        public PawnOwner(){}

        public PawnOwner(ArmyOwnerPawn pawn)
        {
            objectId  = pawn.objectId;
            side      = pawn.startSide;
            // Each PawnInfo is rebuilt through the copy constructor rather than shared with the
            // pawn.
            army      = Copy.Copy.getListCopy(pawn.army, (PawnInfo it) => {return new PawnInfo(it);}); 
            pawnAvatar = pawn.avatar;
            pawnName   = pawn.name;
            pawnLevel  = pawn.level;
            leadership = pawn.leadership;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref objectId.value); 
            saver.Add(ref _side);                                   
            saver.Add(ref army);
            saver.Add(ref pawnAvatar);
            saver.Add(ref pawnName);
            saver.Add(ref pawnLevel);
            saver.Add(ref leadership);
        }
    }

    public class InitBattleData : Network.Core.BinSaver.IDataStruct
    {
        public uint                                 battleId = uint.MaxValue;
        public string                               arenaSceneName = string.Empty;
        public string                               arenaGridName = string.Empty;
        public List<Player>                         players = new List<Player>();
        public List<Mob>                            mobs = new List<Mob>();
        public List<PawnOwner>                      pawns = new List<PawnOwner>();

        public bool                                 isTutorial1Battle = false;
        public bool                                 isTutorial2Battle = false;
        public bool                                 isTutorial3Battle = false;
        public bool                                 bStartAsTutorial  = false;

        public List<DynamicObstacles>               obstacles;
    
        public bool                                 useAdjustLeadership = false;
        public uint                                 maxLevelForPvp = uint.MaxValue;
        public uint                                 maxLeadershipForPvp;
        public List<PawnInfo>                       pawnsCell;
        /// <summary>
        /// Exactly three conditions; serialize indexes 0 to 2 directly, so a shorter array would
        /// throw.
        /// </summary>
        public ArenaPawnInfo.BtlEndCond[]           pawnBtlEndCond = new ArenaPawnInfo.BtlEndCond[3];

        public WaveModeInfo                         waveModeInfo;

        private int                                 _battleMode;
        public Battle1.BattleMode battleMode
        {
            get { return (Battle1.BattleMode)_battleMode; } 
            set { _battleMode = (int)value; }
        }

        public ClientAPvpInfo                      aPvpInfo;

        public bool                                usePowerRunePve = false;

        public bool                                isPveChallenge = false;
        public int                                 startWave;

        public InitBattleData(){}

        public void serialize(Network.Core.BinSaver.ISaver saver)
        {
            saver.Add(ref battleId);
            saver.Add(ref arenaSceneName);
            saver.Add(ref arenaGridName);
            saver.Add(ref players);
            saver.Add(ref mobs);
            saver.Add(ref pawns);
                              
            saver.Add(ref isTutorial1Battle);
            saver.Add(ref isTutorial2Battle);
            saver.Add(ref isTutorial3Battle);
            saver.Add(ref bStartAsTutorial);
            saver.Add(ref obstacles);

            saver.Add(ref useAdjustLeadership);
            saver.Add(ref maxLevelForPvp);
            saver.Add(ref maxLeadershipForPvp);

            saver.Add(ref pawnsCell);
            // Each enum is sent as an int and the int is written back, so the array also picks up
            // values the saver fills in.
            int tmpVal = (int)pawnBtlEndCond[0]; saver.Add(ref tmpVal);
            pawnBtlEndCond[0] = (ArenaPawnInfo.BtlEndCond)tmpVal;
            tmpVal = (int)pawnBtlEndCond[1]; saver.Add(ref tmpVal);
            pawnBtlEndCond[1] = (ArenaPawnInfo.BtlEndCond)tmpVal;
            tmpVal = (int)pawnBtlEndCond[2]; saver.Add(ref tmpVal);
            pawnBtlEndCond[2] = (ArenaPawnInfo.BtlEndCond)tmpVal;
            
            // Mode data follows the end conditions; keep this order, because each field's position
            // in the stream depends on the fields before it.
            saver.Add(ref waveModeInfo);
            saver.Add(ref _battleMode);
            saver.Add(ref aPvpInfo);

            saver.Add(ref usePowerRunePve);
            saver.Add(ref isPveChallenge);
            saver.Add(ref startWave);
        }
    }
}
