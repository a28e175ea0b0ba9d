/*
 * Drives the client side of a battle scene: it turns the server's battle data into cells,
 * obstacles and units, turns mouse hovers and clicks into cursors, paths and battle-logic actions,
 * and shows the result when the battle ends. Setup runs in a fixed order. The constructor builds
 * the helpers, Awake builds the grid loader and cursor, and Start loads the ability, rune and
 * collection data, activates ArenaForm and sets isInit. Only after that does initArena create the
 * BattleLogic (bl) and build the visuals. Each frame, LateUpdate runs the next queued command and
 * then steps the shared battle logic. Most members read bl or arenaForm, so they depend on
 * initArena and Start having succeeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Battle;
using RPG;
using Battle1;
using Graphics;
using Common.Logger;
using BattleClientProtocol;
using BattleLogic1;
using Logic;
using SharedTypes;
using SharedTypes.GlobalImpacts;
using Units;
using Network.Client;
using Gui;
using Runes;
using ItemsCollections;
using Audio;
using Common;
using Protocol;

public class Arena : MonoBehaviour
{
	private static readonly Logger _log = Logger.get(typeof(Arena));


    /// <summary>
    /// Prefix joined with the prefab names that enumObstacles reports in _showArenaBoard, then
    /// loaded through ResourcesEx.Load.
    /// </summary>
    public const string ObstaclesPath	 	= "prefabs/obstacles/";
    public const string arenaDataObjName	= "ArenaData";
	/// <summary>
	/// A GUI widget carrying this attribute, with any value, lets hovers and clicks reach the arena
	/// cells (see isTransparentForMouse).
	/// </summary>
	public const string mouseTransparentAttribute = "transp_mouse";

    /// <summary>
    /// Read once in Awake to build the ArenaLoader, so it must be set before the Arena object
    /// awakes. If the loader fails, both Awake and Start stop early.
    /// </summary>
    public static string loadingArenaGrid   = null;
	/// <summary>
	/// Read in _initCamera. When true, a cinematic that has neither started nor completed is
	/// skipped, and unit bars and input stay unlocked.
	/// </summary>
	public static bool skipStartupCinematics = false;


	// Flag of pve challenge. If it's true battle was initialized as pve challenge.
	public bool isPveChallenge { get; private set; }

	// Start wave of pve challenge. If isPveChallenge is false it has no value.
	public int pveChallengeStartWave { get; private set; }

	// Army id.
	private uint _armyTemplateID = 0;

	/// <summary>
	/// Holds the single current path. Hover handlers create or remove it, and mouseClick reads it
	/// back through getCurrPath.
	/// </summary>
	public PathFinding pathFinding { get; private set; }
	
	/// <summary>
	/// Filled by _getArenaSettingsData from the first ArenaSettings found in the scene, and left
	/// null when there is none.
	/// </summary>
	[HideInInspector]
    public ArenaSettings arenaSettings;

	/// <summary>
	/// Becomes true only at the end of Start, after every data load and the ArenaForm activation
	/// have succeeded. initArena refuses to run until then.
	/// </summary>
	public bool isInit {
		get { return _init; }
	}

	public AbilityProcessor abilityProcessor {
		get { return _abilityProcessor; }
	}

	public ArenaHelper arenaHelper {
		get { return _arenaHelper; }
	}

	public ArenaNetworkHelper networkHelper {
		get { return _networkHelper; }
	}

	public SelectedUnit selectedUnit {
		get { return _selectedUnit; }
	}

	public CommandManager commandManager { get; private set; }

	public ChangedParamsParser changedParamsParser { get; private set; }

	public CellsBaker cellsBaker {
		get { return _cellsBaker; }
	}

	/// <summary>
	/// Reads bl, so it is only usable after initArena has assigned the battle logic.
	/// </summary>
	public int currentRound {
		get { return bl.roundSystem.number; }
	}

	public FriendSpellManager friendSpellManager { get; private set; }
	
    /// <summary>
    /// Taken from arenaSettings.cellBone. When it is not null, _createVisualCells applies it to
    /// every visual cell.
    /// </summary>
    private Material _cellCustomMaterial;
	
    public GameObject cellPrefab;
	public GameObject cellSelectPrefab;
	public GameObject cellPathPrefab;
	public Material cellPathCornerMaterial;
	public Material cellPathCornerMirrMaterial;
	public Material cellPathLineMaterial;
	public Material cellPathStartMaterial;
	public Material cellPathEndMaterial;	
	public ArenaLoader loader;
	/// <summary>
	/// Replaced with a fresh ArenaUnits in Awake. Visual stacks are registered here and looked up
	/// by stack id.
	/// </summary>
	public ArenaUnits units;
	public ArenaForm arenaForm;

    [HideInInspector]
    public string armyName	= string.Empty;

    [HideInInspector]
    public string enemyName = string.Empty;
	
	[HideInInspector]
	public CustomCursor cursor;

	[HideInInspector]
	public ChatWidget tempLog = null;
	
    [HideInInspector]
	public Camera arenaCamera   = null;

	[HideInInspector]
	public GameObject cameraTarget = null;
	
    [HideInInspector]
	public bool isNeedUpdateCellTooltip = true;	

	/// <summary>
	/// Assigned in the constructor. Its activeScroll supplies the scroll id when a spell scroll is
	/// cast in mouseClick.
	/// </summary>
	public readonly HotSpellHelper hotSpellPanelHelper;
	
	public readonly MaxCastRangeViewer maxCastRangeViewer;


	//  materials for outlines
    public List<Material> cellSegmentsMat   = null;
    public Material outlineSelfMaterial         = null;
	public Material outlineMouseOverSelfMaterial   = null;
	public Material outlineEnemyMaterial		= null;

	/// <summary>
	/// Set by _getPostponementEffectPrefab and reset to null unless the resource is a GameObject
	/// with an EffectPlayOnce component, so readers see either null or a checked prefab.
	/// </summary>
	[HideInInspector]
	public Object postponementEffectPrefab    = null; 
	
    public GameObject flyLootPrafab         = null;
    public GameObject flyRubyPrefab         = null;

	/// <summary>
	/// Direction offsets built in Awake. Their order decides which neighbour of the target
	/// _correctAttackPath tries first.
	/// </summary>
	private int[] _deltaEnum;
	private bool _init;
	private SelectedUnit _selectedUnit;
	private ArenaNetworkHelper _networkHelper;
	private AbilityProcessor _abilityProcessor;
	private ArenaHelper _arenaHelper;
	private UnitsFactory _unitsFactory;
	private CellsBaker _cellsBaker;
	 
	/// <summary>
	/// Unity runs this constructor before Awake. Every helper gets this arena, but bl stays null
	/// until initArena, so anything that reads bl must wait for it.
	/// </summary>
	public Arena()
	{
		commandManager      = new CommandManager();
		_selectedUnit       = new SelectedUnit(this);
		_abilityProcessor   = new AbilityProcessor(this);
		_arenaHelper        = new ArenaHelper(this);
		_networkHelper      = new ArenaNetworkHelper(this);
		_unitsFactory       = new UnitsFactory(this);
		pathFinding         = new PathFinding(this);
		changedParamsParser = new ChangedParamsParser(this);
		hotSpellPanelHelper = new HotSpellHelper(this);
		maxCastRangeViewer  = new MaxCastRangeViewer(this);
			
		postponementEffectPrefab = null;
		
		bl = null;

		friendSpellManager = new FriendSpellManager(this);
        currPlayer = new CurrentPlayer();
	}


	/// <summary>
	/// param carries a boxed bool: true sets the left (aggressor) face, false sets the right
	/// (defender) face. A null texture is logged and changes nothing.
	/// </summary>
	public void onAvatarImageLoaded(System.Object param, Graphics.Image texture)
	{
		Debug.Log("onAvatarImageLoaded - called");
		if ((bool)param)
		{
			if (texture == null)
			{
				Debug.Log("Why texture is null ???");
				return;
			}
			Debug.Log("Received data for image avatar - for agressor side, textureHeight=" + texture.Height.ToString());
			arenaForm.setLeftPlayerFace(texture);
		}
		else
		{
			if (texture == null)
			{
				Debug.Log("Why texture is null ???");
				return;
			}
			Debug.Log("Received data for image avatar - for defender side, textureHeight=" + texture.Height.ToString());
			arenaForm.setRightPlayerFace(texture);
		}
	}

	// cell selected
	public void mouseEnterToCell(Cell cell)
	{
		// Picks the cursor for the hovered cell. It applies the tutorial or GUI-overlap gates,
		// then the interaction check, plays the idle "rare" animation, updates outlines and the
		// highlight, and finally tries a path or a target cursor. A null cell does nothing.
		if(null != cell)
		{
            // In a tutorial, a cell the TutorialManager does not allow shows the no-path cursor.
            // The exception is a hovered stack that is a valid target of the active non-moving
            // ability, which still gets the attack cursor and mouse transparency.
            if (bl.isTutorialBattle)
            {
                if (!Gui.TutorialManager.Singleton.PossibleCell(cell.id))
                {
					//for new creature tutorial STEP_"ORC ATTACK THE L@NCER!
					if(selectedUnit.canInteraction && selectedUnit.cell)
					{
						if(cell.id != selectedUnit.cell.id &&  abilityProcessor.activeAbility != null && cell.stackId != 0)
						{
							UnitStack targetStack = units.getUnitStackById(cell.stackId);
							if(targetStack != null && abilityProcessor.targetIsPresent(targetStack) && !abilityProcessor.activeAbility.movedAttack)
							{
								cursor.setCursorOverTarget( abilityProcessor.activeAbility, selectedUnit, targetStack, abilityProcessor.isActivateSpeel);
		                        Gui.TutorialManager.Singleton.MouseTransparent = true;
								return;
							}
						}
					}
                    cursor.setCursor("kg_nopath");
                    Gui.TutorialManager.Singleton.MouseTransparent = false;
                    return;
                }
                else
                {
                    Gui.TutorialManager.Singleton.MouseTransparent = true;
                }
            }
			else
			{
				// Outside a tutorial, hovering is blocked whenever the pointer is over a widget
				// that is neither the arena form nor marked transp_mouse.
				if(!isTransparentForMouse(Gui.Manager.Singleton.OverWidget))
				{
					cursor.setCursor("kg_nopath");
					return;
				}
			}

			// While the selected unit cannot act or has no cell, only the busy cursor is shown,
			// and no path or outline is produced.
			if (!selectedUnit.canInteraction || null == selectedUnit.cell)
			{
				cursor.setCursor("busy");
				return;
			}

			if(cell.stackId > 0)
			{
				UnitStack targetStack = units.getUnitStackById(cell.stackId);
				// Plays the one-shot "rare" animation only on a living, non-pawn stack whose
				// player is idle and has not played it yet.
				if(targetStack != null && !targetStack.isDead && !targetStack.unitStackBase.isPawn && !targetStack.player.isBusy && !targetStack.player.isPlayedRare)
				{
					targetStack.manager.playOnce("rare", false);
				}
			}

			//triggers for show mouse pointer
			UnitOutlineHelper.mouseEnterCell( cell, this);

			cell.setMouseSelect();

            int fromCellId =selectedUnit.cell.id;
			int toCellId = cell.id;

			// Hovering the unit's own cell skips pathfinding and lets arenaHelper choose the self
			// cursor.
			if (toCellId == fromCellId)
			{
				arenaHelper.calcCursorOverSelf(selectedUnit);
			}
			else
			{
				// The move budget is truncated to an int, so a maxDist of 0.9 becomes 0 and
				// tryCreatePath refuses any path.
				int moveDist = (int)selectedUnit.maxDist;
				bool tryCreatePathRes = tryCreatePath(fromCellId, toCellId, moveDist);

				// if active speel dont actual path to target but  looking on position mouse cursor (if true - picked boots)
				if(abilityProcessor.activeAbility == null)
				{
					// With no ability active, a reachable cell shows boots, unless it is busy. In
					// that case the path just built is removed, so a later click cannot move
					// there.
					if ( tryCreatePathRes )
					{
						// restrict walk in spawn cell...
						if(cell.isBusy)
						{
							pathFinding.removePath ();
                            cursor.setCursor("kg_nopath");
						}
						else
						{
							cursor.setCursor("boots");
						}
					}
					else
					{
						cursor.setCursor("kg_nopath");
					}
				}
				else
				{
					// With an ability active, a reachable cell still shows boots. Otherwise an
					// occupied cell is checked as a target, and a moved attack is given one more
					// than the move budget as its path limit.
					if ( tryCreatePathRes )
					{
						cursor.setCursor("boots");
					}
					else if(cell.stackId != 0)
					{
						UnitStack targetStack = units.getUnitStackById(cell.stackId);
						if(targetStack != null)
						{
							if (abilityProcessor.targetIsPresent(targetStack))
							{
		                        if (abilityProcessor.activeAbility.movedAttack)
		                        {
		                            _correctAttackPath(cell, abilityProcessor.activeAbility, moveDist + 1, targetStack);
		                        }
		                        else
		                        {
		                            cursor.setCursorOverTarget(abilityProcessor.activeAbility, selectedUnit, targetStack, abilityProcessor.isActivateSpeel);
		                        }
							}
							else
							{
								cursor.setCursor("kg_nopath");
							}
						}
						else
						{
							cursor.setCursor("kg_nopath");
						}
					}
					else
					{
						cursor.setCursor("kg_nopath");
					}
				}
			}
		}
	}

	// cell unselected
	public void mouseExitFromCell(Cell cell)
	{
        // Removes the path, resets the cursor, then clears the outline state for the cell being
        // left.
        resetForMouseLeave();
		
		//triggers for show mouse pointer
		UnitOutlineHelper.mouseLeaveCell( cell, this);
	}

	/// <summary>
	/// Also registered as ArenaForm's mouse-leave delegate in Start. It reads bl, so it expects
	/// initArena to have run.
	/// </summary>
	public void resetForMouseLeave()
	{
        if (bl.isTutorialBattle)
		{
            Gui.TutorialManager.Singleton.MouseTransparent = false;
		}
		
		pathFinding.removePath();
        cursor.setCursor("kg_nopath");
	}

    /// <summary>
    /// Performs the same steps as resetForMouseLeave.
    /// </summary>
    public void resetForMouseLeave_()
    {
        if (bl.isTutorialBattle)
		{
            Gui.TutorialManager.Singleton.MouseTransparent = false;
		}
		
		pathFinding.removePath();
        cursor.setCursor("kg_nopath");
    }


	/// <summary>
	/// Registered in Start as ArenaForm's mouse-enter delegate, so hover state is rebuilt when the
	/// pointer re-enters the form.
	/// </summary>
	public void onMouseEnterInArenaForm()
    {
        arenaHelper.checkMouseInCell();
    }

	// mouse click on cell
	public void mouseClick(Cell cell, bool fromGuiWidget)
	{
		// Clicks forwarded from a GUI widget bypass both the GUI-overlap check and the tutorial
		// cell gate.
		if(!fromGuiWidget)
		{
			if(!isTransparentForMouse(Gui.Manager.Singleton.OverWidget))
			{
			    return;
			}
		
			// In a tutorial, a click on a disallowed cell is ignored. An allowed click closes the
			// tooltip, or the arrow if no tooltip closed, and plays the click sound once the
			// tutorial has started.
			if (bl.isTutorialBattle)
			{
			    if (Gui.TutorialManager.Singleton.PossibleCell(cell.id))
			    {
			        if (Gui.TutorialManager.Singleton.Started)
			        {
			            if (!Gui.TutorialToolTipForm.Close())
			            {
			                Gui.TutorialArrowForm.Close();
			            }
						SoundManager.Singleton.PlaySound("button_click");
			        }
			    }
			    else
			    {
			        return;
			    }
			}
		}
		
		// Needs a selected stack that may act and a non-null cell. Otherwise the click is dropped.
		if(null == selectedUnit.stack || !selectedUnit.canInteraction || null == cell)
		{
			return;
		}

		maxCastRangeViewer.hide();

		// Reuses the path built by the last hover. It is null when the hover found none, so a
		// click repeats whatever the hover showed.
		List<int> path = pathFinding.getCurrPath();
		RPG.AbilityBase ability = _abilityProcessor.activeAbility;

		if(null == ability)
		{
			if ( null != path )
			{
				bl.actionMove(path, selectedUnit.stack.unitStackBase );
				SoundManager.Singleton.PlaySound("button_click");
			}
		}
		else
		{
			// On an occupied cell the action depends on the mode, checked in this order: friend
			// spell, then spell scroll, then moved attack along the hover path, then stationary
			// attack. Invalid targets are ignored.
			if(cell.isBusy)
			{
				UnitStackBase victim = bl.stackContainer.getStackById(cell.stackId);
				
				if(abilityProcessor.targetIsPresent(victim.unitModel))
				{
					if(abilityProcessor.isActivateFriendSpeel)
					{
						// Interaction is blocked at once. The friend spell is sent only if a hero
						// is selected, but the friend spell manager is refreshed either way.
						selectedUnit.canInteraction = false;
						ObjectId heroId = friendSpellManager.getSelectHeroId();
						if(ObjectId.invalidId != heroId)
						{
							bl.actionUseFriendSpell(victim, heroId);
						}
						friendSpellManager.update(false, currPlayer.player, currPlayer.opponentObjectId);
					}
					else if(abilityProcessor.isActivateSpeel)
					{
						bl.actionUseSpell(victim, hotSpellPanelHelper.activeScroll.itemScrollId);
					}
					else if (ability.movedAttack)
					{
						bl.actionMovedAttack(selectedUnit.stack.unitStackBase, victim, ability, path);
					}
					else
					{
						bl.actionNotmovedAttack(selectedUnit.stack.unitStackBase, victim, ability);
					}
					SoundManager.Singleton.PlaySound("button_click");
				}
			}
			else if(null != path)
			{
				bl.actionMove(path, selectedUnit.stack.unitStackBase);
				SoundManager.Singleton.PlaySound("button_click");
			}
		}
	}

	// mouse move on cell
	public void mouseMove(Cell cell)
	{
		// Each pointer move re-runs the full hover logic, so the cursor and path follow the
		// pointer from cell to cell.
		mouseEnterToCell(cell);
	}
	
	public IEnumerator waitAndShowBtlRes(BattleResult battleResult)
	{
		// A null result just returns the session to its normal scene state, and no result form is
		// shown.
		if(battleResult == null)
		{
			GameCore.getSession().setSceneState(SceneState.Normal);
		}
		else
		{
			bool imWin = (BattleEndType.WinHero == battleResult.heroBattleEndType);
			// Only a win or a loss plays the victory animation and waits for it. For example, an
			// animation time of 3 gives a 4.5 s wait, and other end types queue the form at once.
			if(battleResult.heroBattleEndType == BattleEndType.LooseHero || imWin)
			{
				float time = arenaHelper.playVictoryForWinner(imWin);
				yield return new WaitForSeconds(time + 1.5f);
			}

			LogicSession session = GameCore.getSession();
			// The form is shown through a session task, which later calls _showBattleResult with
			// this arena and the result.
			session.addTask(new ShowBattleResultFormTask(_showBattleResult, this, battleResult));
		}
	}

	private void _showBattleResult(Arena arena, BattleResult battleResult)
	{
		// Freezes the informer and stops music before the result form opens. Rated and friend PvP
		// use the PvP form name, and all other battles use the default form.
		arenaForm.informer.isFreeze = true;

		MusicManager.Singleton.Stop();

		string formName = (battleResult.isRatedPvp || battleResult.isFriendPvp)
			? BattleResultForm.mPVPFormName : BattleResultForm.mFormName;
			
		BattleResultForm battleResultForm = Gui.Manager.Singleton.ActivateForm(formName, true) as BattleResultForm;
		if (battleResultForm != null)
		{
			battleResultForm.ShowBattleResult(this, battleResult);
		}

		// For a PvE challenge, a "Finish" statistic is sent only when the social API exists and
		// the challenge list has an entry for the army id stored in initArena.
		if (isPveChallenge)
		{
			LogicSession clientInfo = GameCore.getSession();
			SocialNetworkApi api = GameCore.getSocialNetworkApi();
			var armyInfo = clientInfo.pveChallenges.FirstOrDefault(c => c.armyId == _armyTemplateID);
			if (api != null && armyInfo != null)
			{
				// Doubled braces are literal braces in string.Format, so clientId 7, army 3 and
				// wave 5 give {"clientId":7,"armyId":3, "finalWave":5}.
				string data = string.Format("{{\"clientId\":{0},\"armyId\":{1}, \"finalWave\":{2}}}",
					clientInfo.playerData.description.clientId,
					_armyTemplateID,
					battleResult.pveChallengeStat.maxWinWave);
						
				api.SendCustomEventStatisticsJS
				(
					"Finish", 
					"PVEChallenge", 
					armyInfo._id.ToString(), 
					null, 
					null, 
					clientInfo.playerData.description.level.ToString(), 
					data
				);
			}
		}

		if (battleResult.showWallPostRequest)
		{
			LogicSession session = GameCore.getSession();
			// The share dialog opens only when the result asks for it and the tutorial friend data
			// is initialised. Its share option is enabled only if the API supports sharing, and
			// the answer goes to _processConfirmShowWallPost.
			if (session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.tutorialFriendData.isInit)
			{
				SocialNetworkApi api = GameCore.getSocialNetworkApi();
				bool isSupportedShare = (api != null) && api.IsSupportedShare();
				string title = TextManager.Singleton.GetText("BR_WallPost_ConfirmShowWallPostTitle");
				string message = TextManager.Singleton.ParseAndFormat("BR_WallPost_ConfirmShowWallPost", arena != null ? arena.enemyName : string.Empty);
				
				
				Gui.AwardDialog.Show(
	                Gui.AwardDialogReason.Achievement,
	                title,
	                message,
	                "itemmall/awards/award_601.png",
	                false,
	                true,
	                isSupportedShare,
	                false,
                    false,
                    AchievementIds.ACHIEVEMENT_TUTORIAL_BATTLE,
                    _processConfirmShowWallPost);
			}
		}
	}

	private void _processConfirmShowWallPost(bool bApply)
	{
		// Does nothing without a social API. Accepting publishes the post, and declining sends an
		// "Ignore" statistic whose level is null when session data is missing.
		SocialNetworkApi api = GameCore.getSocialNetworkApi();
		if (api != null)
		{
			LogicSession session = GameCore.getSession();

			if (bApply)
			{
				if (session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.tutorialFriendData.isInit)
				{
                    SharedTypes.TutorialFriendData tmp = session.playerData.description.tutorialFriendData;
                    // The friend's display name is "first last", inserted into the localized
                    // description.
                    string playerName = string.Format("{0} {1}", tmp.firstName, tmp.lastName);
                    SharingInfo info = new SharingInfo();
					
					info.Title = TextManager.Singleton.GetText("BR_WallPost_title");
					info.Text = TextManager.Singleton.GetText("BR_WallPost_text");
                    info.Description = TextManager.Singleton.ParseAndFormat("BR_WallPost_description", playerName);

					info.AchievementData = new SharedTypes.AchievementData();
					info.AchievementData.id = 601;
                    // The gift id comes from the session's base coefficients, not from the
                    // achievement data itself.
                    info.AchievementData.giftId = (uint)GameCore.getSession().baseCoefficients.tutorialBattleShareReward;
                    info.AchievementInfo = session.achievements.GetAchievementInfoByID(info.AchievementData.achievementId);
					info.SharingType = SharingInfo.Type.Achievement;

					api.Publish(info);
				}
			}
			else
			{
				string level = null;
				if (session != null && session.playerData != null && session.playerData.description != null)
				{
					level = session.playerData.description.level.ToString();
				}
				
				api.SendCustomEventStatisticsJS("Ignore", "Basic", "Share", "VsFightWin", null, level);
			}
		}
	}
	
	/// <summary>
	/// After the delay, runs the stack's pending interaction and then reports the command as ended,
	/// so LateUpdate can start the next queued command.
	/// </summary>
	public IEnumerator waitInteractionForSpeelUse(UnitStack stack, float delay)
	{
		yield return new WaitForSeconds(delay);
		stack.player.interaction(stack.manager.interactionData);
		commandManager.ended();
	}

	/// <summary>
	/// Returns false for a null widget or when no arena form exists, and true for the arena form
	/// itself or any widget carrying the transp_mouse attribute.
	/// </summary>
	public bool isTransparentForMouse(Gui.Widget widget)
	{
		bool res = false;
		if(widget == null)
		{
			return false;
		}

		if(arenaForm == null)
		{
			return false;
		}
		
		if(widget == arenaForm)
		{
			res = true;
		}
		else
		{
			string str = null;
			if(widget.GetAttribute(mouseTransparentAttribute, ref str))
			{
				res = true;
			}
		}

		return res;
	}

	private void LateUpdate()
    {
		// Runs the queued command before stepping the logic. Before initArena, only the command
		// queue runs, because bl is null.
		commandManager.tryExecuteNextCmd();

		if(bl != null)
		{
			// Shared battle logic advances by the frame's delta time, once per rendered frame.
			bl.stepForSharedCode(Time.deltaTime);
		}
    }
	
	private void Awake()
	{
		// Runs before Start. When the loader fails, it returns before the mesh and cursor are
		// created, and Start stops on the same isOk check.
		units = new ArenaUnits();

		_createDeltaEnum();

		string gridName = loadingArenaGrid;
		loader = new ArenaLoader(gridName);

        if (!loader.isOk)
        {
            _log.Error("Arena.Awake(): error initialisation 'ArenaLoader', gridName={0}", loadingArenaGrid);
            return;
        }
		
        // The shared cell mesh is sized from the loader's distance before initArena instantiates
        // any cell prefab.
        CellMeshGenerator.createMesh(loader.distance);
		_createCustomCursor();
	}
	
	private void _initCamera()
	{
        // With cinematics starting, unit bars and input are locked. When they are skipped, or the
        // camera or component is missing, both are unlocked and the missing part is logged.
        arenaCamera = Camera.main;

        bool lockUnitBars = false;
        bool blockInput = false;
		if (arenaCamera != null)
		{
			CameraCinematics cm = arenaCamera.GetComponent<CameraCinematics>();
			if (cm != null)
			{
                if (skipStartupCinematics)
                {
                    if (!cm.isStarted && !cm.isCompleted)
                    {
                        cm.skip();
                    }
                }
                else
                {
                    lockUnitBars = true;
                    blockInput = true;

                    cm.init();
                }
			}
			else
			{
				_log.ErrorA("{0} component not found.", typeof(CameraCinematics));
			}
		}
        else
        {
            _log.ErrorA("Can't get main camera.");
        }

        setLockUnitBars(lockUnitBars);
        setBlockInput(blockInput);
	}

    public void setLockUnitBars(bool lockUnitBars)
    {
        // A lock hides the health bars, and every unit's info is refreshed so the change shows at
        // once.
        arenaForm.healthBarsVisible = !lockUnitBars;
        arenaForm.UpdateAllUnitInfo();
    }

    public void setBlockInput(bool block)
    {
        arenaForm.setBlockInput(block);
    }

	private void _createDeltaEnum()
	{
		// Offsets 0, -1, 1, -2, 2, 3 try the pointed direction first, then step outward to
		// alternate sides, ending at +3.
		_deltaEnum = new int[6];	
		_deltaEnum[0] = 0;
		_deltaEnum[1] = -1;
		_deltaEnum[2] = 1;
		_deltaEnum[3] = -2;
		_deltaEnum[4] = 2;
		_deltaEnum[5] = 3;
	}
	
    private bool _creteAttackPathHelper(CellBase cb, int fromCellId, int maxDist)
	{
		bool res = false;

		// A candidate must exist, be free and be passable for everyone. Only then is a path
		// attempted, and on success the path stays in pathFinding.
		if(null != cb && !cb.isBusy && cb.isPassabilityAll)
		{
			res = tryCreatePath(fromCellId, cb.id, maxDist);
		}

		return res;
	}

	private void _createCustomCursor()
	{
		cursor = new CustomCursor(this);
	}

    private void Start()
    {
        // Every data load must succeed. Any failure returns before _init is set, so initArena will
        // later refuse to run.
        if (!loader.isOk)
        {
            _log.Error("Arena.Start(): not inited 'ArenaLoader'");
            return;
        }

		_getArenaSettingsData();

        if (!RPG.AbilityBase.loadData())
        {
            _log.Error("Arena.Start(): Invalid load all abilities description.");
            return;
        }

        if (!RuneManager.instance.loadRunesDataForClient())
        {
            _log.Error("Arena.Start(): Invalid load all runes description.");
            return;
        }

        if (!ItemsCollections.Manager.loadDataForClientCode())
        {
            _log.Error("Arena.Start(): Invalid load all 'item collection templates' description.");
            return;
        }

        selectedUnit.init();

		Gui.Manager.Singleton.DeactivateAllForms();
		// ArenaForm must be active before _initCamera, because setLockUnitBars and setBlockInput
		// both dereference it. All other forms are deactivated first.
		arenaForm = Gui.Manager.Singleton.ActivateForm("ArenaForm") as ArenaForm;
		if(arenaForm == null)
		{
			return;
		}

        _initCamera();

		// Hover delegates are wired only after the form exists. Their handlers read bl, so they
		// assume initArena runs before the pointer reaches the form.
		arenaForm.setMouseEnterDelegate(onMouseEnterInArenaForm);
		arenaForm.setMouseLeaveDelegate(resetForMouseLeave);

		arenaForm.setArena(this);
		arenaForm.Camera = arenaCamera;

		arenaForm.resetAbilitySlots();
		arenaForm.UpdateState();
		arenaForm.InitFriendsWidget();

		tempLog = arenaForm.chatWidget;

        WaitingLoadBattleForm form = WaitingLoadBattleForm.Show();
        if (form != null)
        {
            form.setArena(this);
        }

		_getPostponementEffectPrefab();
		
		_init = true;
    }

	private void _getPostponementEffectPrefab()
	{
		// The prefab is accepted only if it loads, is a GameObject and has EffectPlayOnce. Each
		// failure is logged and leaves the field null.
		string pathEffect = "prefabs/effects/fx_ui_unit_pas";

		postponementEffectPrefab = ResourcesEx.LoadResources<Object>(pathEffect);
		if(null == postponementEffectPrefab)
		{
			_log.Error("Can't load prefab='{0}', for postponement step effect.", pathEffect);
		}
		else
		{
			GameObject goPostponement = postponementEffectPrefab as GameObject;
			if(null == goPostponement)
			{
				_log.Error("Can't cast instance prefab '{0}' to 'GameObject'.", pathEffect);
				postponementEffectPrefab = null;
			}
			else
			{
	        	EffectPlayOnce epo = goPostponement.GetComponent<EffectPlayOnce>();
				if(null == epo)
				{
					_log.Error("Can't get 'EffectPlayOnce' component from prefab '{0}'.", goPostponement.name);
					postponementEffectPrefab = null;
				}
			}
		}
	}

	private void _getArenaSettingsData()
	{
		arenaSettings = null;
        // Only the first ArenaSettings found is used. With none, units get no settings and cells
        // keep their default material.
        Object[] objs = GameObject.FindSceneObjectsOfType(typeof(ArenaSettings));
        if ((objs != null) && (objs.Length > 0))
        {
           	arenaSettings = objs[0] as ArenaSettings;
           	if(null != arenaSettings)
           	{
				units.setUnitSettings(arenaSettings);
				_cellCustomMaterial = arenaSettings.cellBone;
           	}
        }
	}

    private void _correctAttackPath(Cell cell, RPG.AbilityBase ability, int maxDist, UnitStack target)
    {
        // For a moved attack, picks where to stand and the attack direction from the exact pointer
        // position inside the target cell. Any earlier path is removed first.
        pathFinding.removePath();

		Ray ray = arenaCamera.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(ray);

		if (hits.Length > 0)
		{
			for (int i = 0, iEnd = hits.Length; i < iEnd; ++i)
			{
				Cell mouseOverCell = hits[i].collider.gameObject.GetComponent<Cell>();
				if (null != mouseOverCell)
				{
					// The direction is measured on the target cell toward the ray hit point.
					// MAX_VAL means no direction, and that hit is skipped.
					Neighbors neighborDir = cell.getDirToPointInPlane(hits[i].point);
					if (neighborDir != Neighbors.MAX_VAL)
					{
                        UnitStack myStack = selectedUnit.stack;
						// If the attacker already stands on the pointed side, no path is needed,
						// and the attack faces the inverse of that direction.
						if (selectedUnit.cell.id == cell.neighborIds[(int)neighborDir])
						{
							Neighbors dir = Geometry.invertDir(neighborDir);
							cursor.setAttackCursor(dir, myStack, target, ability);
							if (ability.areaType == DistribTargetType.Conical)
							{
								cell._setAoeHighlightForCone(ability, dir, this);
							}
							return;
						}

						// Otherwise neighbours are tried in _deltaEnum order: with pointed
						// direction d, that is d, d-1, d+1, d-2, d+2, d+3. The first reachable one
						// wins.
						for (int j = 0; j < _deltaEnum.Length; j++)
						{
                            Neighbors dirNeighbor = NeighborsMath.inc(neighborDir, _deltaEnum[j]);
							CellBase neighbor = cell.cellBase.neighbors[(int)dirNeighbor];
							if (_creteAttackPathHelper(neighbor, selectedUnit.cell.id, maxDist))
							{
                                Neighbors dir = Geometry.invertDir(dirNeighbor);
								cursor.setAttackCursor(dir, myStack, target, ability);
								if (ability.areaType == DistribTargetType.Conical)
								{
									cell._setAoeHighlightForCone(ability, dir, this);
								}
								return;
							}
						}
						
						// If no neighbour can be reached but the attacker is adjacent on some
						// side, that adjacency direction is used without a path.
						if (selectedUnit.cell.getDirToNeighbor(cell, out neighborDir) && neighborDir != Neighbors.MAX_VAL)
						{
							cursor.setAttackCursor(neighborDir, myStack, target, ability);
							if (ability.areaType == DistribTargetType.Conical)
							{
								cell._setAoeHighlightForCone(ability, neighborDir, this);
							}
							return;
						}
					}
				}
			}
		}

        // Reached when no hit gives a usable direction or standing cell.
        cursor.setCursor("kg_nopath");
    }

    public bool tryCreatePath(int from, int to, int maxDist)
    {
        // A zero or negative budget is rejected before pathFinding is called, so no path is
        // stored.
        if (maxDist <= 0)
        {
            return false;
        }

        return pathFinding.createPath(from, to, maxDist); 
    }

    private void OnApplicationQuit()
    {
        // Stops pending coroutines, such as the result wait or tutorial delays, through
        // QuitManager.TryDo.
        QuitManager.TryDo(() => StopAllCoroutines());
    }
	
    public BattleLogic1.BattleLogic bl { get; private set; }

    /// <summary>
    /// Created in the constructor and filled in initArena only after the battle logic has
    /// initialised.
    /// </summary>
    public CurrentPlayer currPlayer		{ get; private set; }

    public bool initArena(BattleClientProtocol.InitBattleData initData) 
    {
		// Requires Start to have finished. Otherwise it logs a fatal error and returns false.
		if(!isInit)
		{
			_log.Fatal("Arena.initArena(): Game object 'Arena' not init.");
		    return false;
		}

		// The PvE flags are stored before BattleLogic is built, because its constructor takes
		// isPveChallenge.
		isPveChallenge = initData.isPveChallenge;
		pveChallengeStartWave = initData.startWave;
		
        bl = new BattleLogic(initData.battleMode, initData.usePowerRunePve, isPveChallenge);
        if (!bl.initByData(initData, this))
        {
            _log.Fatal("Arena.initArena(): Error initialising battleLogic.");
            return false;
        }

        // currPlayer is filled before the visuals, because _setNames reads currPlayer.isAggressor.
        currPlayer.setData(this);

		List<ClientAPvpInfo.BuffInfo> aPvpBuffsList = null;
		// Async PvP buffs are passed on only in AsyncPvp mode with PvP info present. Otherwise the
		// list stays null.
		if(initData.battleMode == BattleMode.AsyncPvp && initData.aPvpInfo != null)
		{
			aPvpBuffsList = initData.aPvpInfo.buffsList;
		}

        _initVisualData(aPvpBuffsList);
		
		if(null != arenaCamera)
		{
			CameraFreeMove cfm = arenaCamera.GetComponent<CameraFreeMove>();
			// Free camera movement is unlocked except in tutorial battles.
			if(null != cfm && !bl.isTutorialBattle)
			{
				cfm.lockUserMoved = false;
			}
		}

		//  net sim
		var netsimSet = ClientNetwork.the.getPhotonPeer().NetworkSimulationSettings;
		netsimSet.IncomingLag = 500;
		netsimSet.IncomingJitter = 500;
		netsimSet.OutgoingLag = 500;
		netsimSet.OutgoingJitter = 500;
				  
		// The first mob's army template id is stored even without a social API, so the finish
		// statistic can find it. The "Start" statistic needs the API, a mob and a matching
		// challenge entry.
		if (isPveChallenge)
		{			
			LogicSession clientInfo = GameCore.getSession();
			SocialNetworkApi api = GameCore.getSocialNetworkApi();
			Mob mob = initData.mobs.FirstOrDefault();
			PveChallenge armyInfo = null;
			if (mob != null)
			{
				_armyTemplateID = mob.armyTemplateId;
				armyInfo = clientInfo.pveChallenges.FirstOrDefault(c => c.armyId == mob.armyTemplateId);
			}

			if (api != null && mob != null && armyInfo != null)
			{
				string data = string.Format("{{\"clientId\":{0},\"armyId\":{1}, \"startWave\":{2}}}",
					clientInfo.playerData.description.clientId,
					mob.armyTemplateId,
					pveChallengeStartWave);

				api.SendCustomEventStatisticsJS
				(
					"Start",
					"PVEChallenge",
					armyInfo._id.ToString(),
					null,
					null,
					clientInfo.playerData.description.level.ToString(),
					data
				);
			}
		}
        return true;
    }

    public bool canUsePrediction()
    {
        // Prediction needs the battle logic's flag and strictly more than 2 s of turn time left.
        // At exactly 2.0, it returns false.
        return bl.predictionOn && arenaForm.getRemainTurnTime() > 2.0f;
    }
	
	public void smoothShow(UnityEngine.Object effectPrefab, string unitShortCut)
	{
        UnitStack us = null;
        // us ends up as the model of the stack passed to the callback last.
        bl.stackContainer.enumStacks( u => u.unitBase.unitDescription.shortcut == unitShortCut,
            u =>
            {
                us = u.unitModel;
           	}, true);

		// A missing unit still advances the tutorial, so the tutorial does not stall.
		if(us == null)
		{
			_log.Error("Arena.smoothShow(): can't find creature by shortcut = '{0}'", unitShortCut);
			Gui.TutorialManager.Singleton.ShowNext();
			return;
		}

		GameObject effect = Object.Instantiate(effectPrefab, us.player.transform.position, us.player.transform.rotation) as GameObject;
		// The effect prefab must carry EffectPlayOnce. Its lifetime drives both the fade-in of the
		// unit from 0 to 1 alpha and the wait before the next tutorial step.
		float delay = effect.GetComponent<EffectPlayOnce>().actualTimeLife;
		StartCoroutine(_delayForNextTutorialStep(delay));
		us.unitOutlineHelper.startChengeAlphaForRenderModel(0.0f, 1.0f, delay);
	}
	
	private IEnumerator _delayForNextTutorialStep(float delay)
	{
		yield return new WaitForSeconds(delay);
		Gui.TutorialManager.Singleton.ShowNext();
	}
	

	
	/******* data for arena *********************************************************************/
	private void _initVisualData(List<ClientAPvpInfo.BuffInfo> aPvpBuffsList)
	{
		// Cells are created first, because _showArenaBoard hides the cellClient objects that
		// _createVisualCells links. Units are created last.
		_createVisualCells();
		
		_initHotspellPanel();
		_showBattleInfo(aPvpBuffsList);
		_showArenaBoard();
		_showUnits();
	}
	
	private void _createVisualCells()
	{
		List<Cell> vCells = new List<Cell>();

		// For each logic cell, a prefab is instantiated at its client position and linked both
		// ways, with the custom material when one exists.
		bl.arenaBoardBase.enumCells(delegate (CellBase cb)
        {
			// start new creation
			GameObject goClientCell = Object.Instantiate(cellPrefab, cb.clientPos, transform.rotation) as GameObject;

			Cell vCell  = goClientCell.GetComponent(typeof(Cell)) as Cell;
			vCell.setData(this, cb);
			cb.setCellClient(vCell);

			if(null != _cellCustomMaterial)
			{
				vCell.setCellBoneMtrl(_cellCustomMaterial);
			}

            vCells.Add(vCell);
		});


		//find the baker
        _cellsBaker = FindObjectOfType(typeof(CellsBaker)) as CellsBaker;

		// Registration with CellsBaker happens only when one exists in the scene. Otherwise the
		// cells stay unregistered.
		if (_cellsBaker != null)
        {
		    //add cells to baker
		    _cellsBaker.RegistrateCells(vCells);
        }
	}
		                     
	private void _initHotspellPanel()
	{
		// Skipped when the form or its hot scroll panel is missing. Otherwise the panel is shown,
		// the PvP hide flag is cleared and it is refilled.
		if(arenaForm != null && arenaForm.hotScrollPanel != null)
		{
			arenaForm.setHotSpellsVisible(true, true);
			arenaForm.hotScrollPanel.hideBecausePvPBattle = false;
			arenaForm.hotScrollPanel.populateHotScrolls();
		}
	}
	
	private void _showBattleInfo(List<ClientAPvpInfo.BuffInfo> aPvpBuffsList)
	{
        ArmyOwnerBase aggressor = null;
        ArmyOwnerBase defender = null;
        // Only mobs and players are considered. If several share a start side, the last one
        // enumerated is kept.
        bl.armyOwnerContainer.enumAll(aob =>
        {
            if (aob.isMob || aob.isPlayer)
			{
				if (SideType.AGGRESSOR == aob.startSide)
                {
                    aggressor = aob;
                }
				else if(SideType.DEFENDER == aob.startSide)
                {
                    defender = aob;
                }
			}
       	});

        // If a side is missing, the error is logged and names, avatars, icons and bonuses are all
        // left unset.
        if (aggressor == null || defender == null)
		{
			_log.Fatal("Arena:_showBattleInfo(): Can't get 'aggressor' or 'defender', {0}, {1}",
                (aggressor == null) ? "'aggressor==null'" : string.Empty,
				(defender == null) ? "'defender==null'" : string.Empty);
			return;
		}

		arenaForm.initStepTimePanel();
        arenaForm.setLeftOpponentLevel(aggressor.getLevel());
		arenaForm.setRightOpponentLevel(defender.getLevel());

        // Elo ratings are shown only for player owners.
        if(aggressor.isPlayer)
            arenaForm.setLeftOpponentElo(((ArmyOwnerPlayer)aggressor).battleHeroDesc.pvpHeroInfo.iEloRating);
        if (defender.isPlayer)
            arenaForm.setRightOpponentElo(((ArmyOwnerPlayer)defender).battleHeroDesc.pvpHeroInfo.iEloRating);
		
		_setNames(aggressor, defender);
		
		_setAvatars(aggressor, defender);
		
		_setPlatformIcons(aggressor, defender);
		
		_setBonusData(aggressor, defender, aPvpBuffsList);
	}
	
	private void _setBonusData(ArmyOwnerBase aggressor, ArmyOwnerBase defender, List<ClientAPvpInfo.BuffInfo> aPvpBuffsList)
	{
		if(aggressor.isPlayer)
		{
			arenaForm.setLeftBonusData(((ArmyOwnerPlayer)aggressor).battleHeroDesc);
		}

		if(defender.isPlayer)
		{
			// Async PvP buffs are attached only to the right-hand (defender) side.
			arenaForm.setRightBonusData(
				((ArmyOwnerPlayer)defender).battleHeroDesc, aPvpBuffsList);
		}
	}
	
	private void _setPlatformIcons(ArmyOwnerBase aggressor, ArmyOwnerBase defender)
	{
		if(aggressor.isPlayer)
		{
			arenaForm.setLeftPlayerPlatform(
				((ArmyOwnerPlayer)aggressor).battleHeroDesc.lastDeviceType,
				((ArmyOwnerPlayer)aggressor).battleHeroDesc.lastDeviceSubType);
		}

		if(defender.isPlayer)
		{
			arenaForm.setRightPlayerPlatform(
				((ArmyOwnerPlayer)defender).battleHeroDesc.lastDeviceType,
				((ArmyOwnerPlayer)defender).battleHeroDesc.lastDeviceSubType);
		}
	}
	
	private void _setAvatars(ArmyOwnerBase aggressor, ArmyOwnerBase defender)
	{
		// Only local avatar paths are set here. Server-loaded avatars arrive later through
		// _onAvatarImageLoaded.
		string resPath = null;

		resPath = _getAvatarHelper(aggressor, true);
		if(!string.IsNullOrEmpty(resPath))
		{
			arenaForm.setLeftPlayerFace(resPath);
		}
		
		resPath = _getAvatarHelper(defender, false);
		if(!string.IsNullOrEmpty(resPath))
		{
			arenaForm.setRightPlayerFace(resPath);
		}
	}
	
	private string _getAvatarHelper(ArmyOwnerBase armyOwner, bool isAggressor)
	{
		string res = null;
     
      	int sex = 0;
        bool isInitPictureFromServer = true;
      	// Players and the tutorial friend mob load their picture from the server, with a sex
      	// value. Other mobs use a local path, and pawns are rejected with null.
      	if (armyOwner.isPlayer)
     	{
			sex = ( ((ArmyOwnerPlayer)armyOwner).battleHeroDesc.sex );
     	}
     	else if (armyOwner.isMob)
     	{
			ArmyOwnerMob mob = (ArmyOwnerMob)armyOwner;
      		if (mob.is2stTutorialFriend)
      		{
      			sex = mob.sexFor2stTutorialBattle;
      		}
      		else
            {
                isInitPictureFromServer = false;
            }
      	}
      	else
     	{
			_log.Error("Arena._getAvatarHelper(): try get avatar for pawn");
            return null;
     	}

		string avatar = armyOwner.getAvatar();

		if(isInitPictureFromServer)
        {
		    // isAggressor is the callback's param, which _onAvatarImageLoaded casts back to bool
		    // to pick the side. The method then returns null.
		    GameCore.getSocialNetworkApi().LoadAvatar(avatar, sex, new loadAvatarDelegate(_onAvatarImageLoaded), true, isAggressor);
        }
		else
		{
			if (!string.IsNullOrEmpty(avatar))
			{
				// For example, avatar "orc" gives "textures/units_avatars/orc". An empty avatar
				// leaves the result null.
				res = "textures/units_avatars/" + avatar;
			}
		}

		return res;
	}

	private void _setNames(ArmyOwnerBase aggressor, ArmyOwnerBase defender)
	{
		// The aggressor is always on the left. In PvE, mob names are localized keys, except the
		// tutorial friend mob, whose name is shown as given, with the same flag as a player name.
		if (bl.isPve)
		{
			if(currPlayer.isAggressor)
			{
				armyName = aggressor.getName();
				arenaForm.setLeftPlayerName(armyName, true);
				ArmyOwnerMob tmp = defender as ArmyOwnerMob;
				if (tmp != null && tmp.is2stTutorialFriend)
				{
					enemyName = defender.getName();
					arenaForm.setRightPlayerName(enemyName, true);
				}
				else
				{
					enemyName = TextManager.Singleton.GetText(defender.getName());
					arenaForm.setRightPlayerName(enemyName, false);
				}
			}
			else
			{
				armyName = defender.getName();
				arenaForm.setRightPlayerName(armyName, true);
				ArmyOwnerMob tmp = aggressor as ArmyOwnerMob;
				if (tmp != null && tmp.is2stTutorialFriend)
				{
					enemyName = aggressor.getName();
					arenaForm.setLeftPlayerName(enemyName, true);
				}
				else
				{
					enemyName = TextManager.Singleton.GetText(aggressor.getName());
					arenaForm.setLeftPlayerName(enemyName, false);
				}
			}
		}
		else if(currPlayer.isAggressor)
		{
			armyName = aggressor.getName();
			arenaForm.setLeftPlayerName(armyName, true);
			enemyName = defender.getName();
			arenaForm.setRightPlayerName(enemyName, true);
		}
		else
		{
			armyName = defender.getName();
			arenaForm.setRightPlayerName(armyName, true);
			enemyName = aggressor.getName();
			arenaForm.setLeftPlayerName(enemyName, true);
		}
	}
	
	private void _onAvatarImageLoaded(System.Object param, Graphics.Image texture)
	{
		// Behaves like onAvatarImageLoaded but logs through _log. A null texture stops it before
		// param is read.
		if (texture == null)
        {
            _log.Error("Arena._onAvatarImageLoaded() - Why texture is null ???");
            return;
        }

		if ((bool)param)
		{			
			_log.Debug("Received data for image avatar - for agressor side, textureHeight={0}", texture.Height.ToString());
			arenaForm.setLeftPlayerFace(texture);
		}
		else
		{                       
			_log.Debug("Received data for image avatar - for defender side, textureHeight={0}", texture.Height.ToString());
			arenaForm.setRightPlayerFace(texture);
		}
	}

	private void _showArenaBoard()
	{
        bl.arenaBoardBase.enumObstacles(
            (c1, c2, prefabName) =>
        {
        	// A two-cell obstacle deactivates both cell objects and places the prefab at the first
        	// cell.
        	c1.cellClient.gameObject.active = false;
        	c2.cellClient.gameObject.active = false;
        	Object prefab = ResourcesEx.Load<Object>(ObstaclesPath + prefabName);
        	if (null != prefab)
        	{
            	// The rotation turns around the up axis by 360 minus the direction angle. For
            	// example, an angle of 60 gives 300 degrees.
            	float angle = 360.0f - Geometry.dir2angle(c1.dirToNeighbor);
        		GameObject obstacle = Object.Instantiate(prefab, c1.clientPos, Quaternion.AngleAxis(angle, Vector3.up)) as GameObject;
        		_postponeObjectRendering(obstacle, 2011);
        	}
        }, (c, prefabName) =>
        {
        	// A single-cell obstacle only hides the cell renderer, and the cell object stays
        	// active. A missing prefab still leaves the cell hidden.
        	c.cellClient.renderer.enabled = false;
        	Object prefab = ResourcesEx.Load<Object>(ObstaclesPath + prefabName);
        	if (null != prefab)
        	{
            	float angle = 360.0f - Geometry.dir2angle(c.dirToNeighbor);
            	Quaternion q = Quaternion.AngleAxis(angle, Vector3.up);
        		GameObject obstacle = Object.Instantiate(prefab, c.clientPos, q) as GameObject;
        		_postponeObjectRendering(obstacle, 2011);
        	}
        });
	}
    private void _postponeObjectRendering(GameObject go, int nPriority)
    {
        if (go != null)
        {
            // Raises the render queue of every material whose shader name lacks "outline" to at
            // least nPriority, and never lowers it. For example, 2000 becomes 2011, and 3000 stays
            // 3000.
            Renderer[] rends = go.GetComponentsInChildren<Renderer>();
            if (rends != null)
            {
                for (int i = 0, iEnd = rends.Length; i < iEnd; ++i)
                {
                    Material mat = rends[i].material;
                    if (mat != null && !mat.shader.name.ToLower().Contains("outline") && mat.renderQueue < nPriority)
                    {
				        mat.renderQueue = nPriority;
                    }
                }
            }
        }
     }
	
	private void _showUnits()
	{
        // Each stack gets a visual. Failures are logged and skipped, so one bad unit does not stop
        // the rest.
        bl.stackContainer.enumStacks(null,
            us =>
            {
                if (!_createStack(us))
                {
                    _log.Error("Error create unit '{0}', creatureId={1}.", us.unitBase.name, us.unitBase.creatureId);
                }
			},
            false);
	}

    public bool createForWaveMode(UnitStackBase us, bool showSpawnEffect)
    {
        // The spawn effect runs only when requested. The unit stays invisible for a third of the
        // effect's lifetime, for example 0.5 s for a 1.5 s effect.
        bool res = _createStack(us);

        if (showSpawnEffect)
        {
            UnityEngine.Object fxNewWave = Battle.AbilityUsingHelper.getEffectPrefab("fx_new_wave", false);
			if( null == fxNewWave )
			{
				_log.Error("BattleLogic.addMobWave(): Can't get effect prefab name - '{0}'", "fx_new_wave");
			}
			else
			{
				var creaTrans = us.cell.cellClient.transform;
	            GameObject newWaveEffect = Object.Instantiate(fxNewWave, creaTrans.position, creaTrans.rotation) as GameObject;
		        us.unitModel.player.setDelayBeforeVisible(newWaveEffect.GetComponent<EffectPlayOnce>().timeLife / 3);
			}
        }

        return res;
    }
	
	private bool _createStack(UnitStackBase us)
	{
		// The factory result links both ways with the logic stack. It is then attached to the
		// form, registered in units, given outline materials and moved in the render queue.
		UnitStack stack = _unitsFactory.create(us);
		if(null == stack)
		{
			_log.ErrorA("Can't create unitId={0}.", us.id);
			return false;
		}
		
        us.unitModel = stack;
        stack.unitStackBase = us;
        stack.chainAbilityHelper.setArena(this);

		arenaForm.AttachUnitData(stack, stack.player.rootDummyTransform);

		units.addUnitStack(stack);

        stack.unitOutlineHelper.setOutlineMaterials(units, this);

        _postponeObjectRendering(us.unitModel.gameObj, 2011);
		
		return true;
	}

	/****************************
	******** Destroy ************/
	
	private void OnDestroy()
	{
		// Only the selected-unit reference is cleared here.
		_selectedUnit = null;
	}
	
	public void resetTutorialMode()
	{
        // Tutorial flags are cleared first, so the escape button state and the time bar unfreeze
        // reflect a normal battle.
        bl.resetTutorialFlags();
        arenaForm.updateEscapeBtnState();
        arenaForm.setTimeBarFreeze(false);
	}
}
