/*
 * Declares the shared enum types for network actions, server requests, unit and item kinds, game
 * states, UI and audio keys. Most enums take implicit values counting up from zero, so their
 * member order fixes their numbers. LocalActionTypes and ActionTypes instead give every member an
 * explicit number. Several enums declare alias members that share a value with another member. For
 * example, PlayerType.None, PlayerType.Invalid and PlayerType.Unsetted are all zero.
 */
using System;
using UnityEngine;

/// <summary>
/// Unsetted is zero, so it is the value of any UnitTypes field left unassigned.
/// </summary>
public enum UnitTypes {
    Unsetted,
    Infantry,
    Archer,
    Cavalry,
    SiegeWeapon,
    Dummy,
    Trash,
}
/// <summary>
/// Every member has an explicit number, running without gaps from 0 to 77. Reordering members keeps
/// their values, and a new member needs a number not used yet. The region markers only fold code in
/// the editor and change no values.
/// </summary>
public enum LocalActionTypes {

    None = 0,

    #region //- NETWORK ACTIONS ----------

    ClientConnected = 1,
    ClientDisconnected = 2,
    ClientConnecting = 3,
    ListenStarted = 4,
    StartGame = 5,


    #endregion

    #region //- GAME ACTIONS ----------
    PlayerReady = 6,
    Error = 7,
    Success = 8,
    StartInteract = 9,
    EndInteract = 10,
    StartProcess = 11,
    EndProcess = 12,
    PickItem = 13,
    TeamSelected = 14,
    PutItem = 15,
    StartMove = 16,
    EndMove = 17,
    MinionWear = 18,
    StartRepair = 19,
    EndRepair = 20,
    CreatePlayer = 21,
    UnitReady = 22,
    ClientReady = 23,
    CastleObjectUpgradeStart = 24,
    CastleObjectSold = 25,
    CastleObjectBought = 26,
    UnitDied = 27,
    MinionWrongWear = 28,
    TeamChanged = 29,
    DestroyObject = 30,
    UpgradeObject = 31,
    StartClimb = 32,
    LobbyClientConnected = 33,
    LobbyClientDisconnected = 34,
    CancelCastleObjectUpgrade = 35,
    CastleObjectUpgradeCompleted = 36,
    SellStarted = 37,
    SellCanceled = 38,
    SellCompleted = 39,
    SiegeWeaponReady = 40,
    LobbyPlayerReadyStatus = 41,
    PlayerJoinToLobby = 42,
    PlayerLeaveFromLobby = 43,
    GameEnded =44,
    GameCreated =45,
    CharacterDied =46,
    UnitBoosted = 47,
    UnitUnboosted =48,
    FireBallista = 49,
    CastleObjectTradeCompleted =50,
    NicknameChanged =51,
    GamePlayerDown =52,
    Slap = 53,
    StunEnded = 54,
    ItemPassed = 55,
    CameraModeChanged = 56,
    SiegeWeaponQueueUpdated = 57,
    StoredObjectUpdated =58,
    VoteStarted = 59,
    Achievement = 60,
    MinionAssigned = 61,
    MinionSent = 62,
    CharacterMovement = 63,
    GemInfo = 64,
    LoadRune = 65,
    CreateRoomCode = 66,
    SetRoomCode = 67,
    SiegeWeaponCreateApproved = 68,
    MatchFinding = 69,
    CancelMatchFinding = 70,
    MatchFound = 71,
    ProductionGoodUpdate = 72,
    CastlePlayers = 73,
    GameModeChanged = 74,
    Dance = 75,
    BuyScreenClosed = 76,
    ConnectedToTwitch = 77
    #endregion
}
/// <summary>
/// These numbers, from 0 to 31, are separate from LocalActionTypes. The same name can carry
/// different values in the two enums: LoadRune is 65 there and 28 here.
/// </summary>
public enum ActionTypes {
    None = 0,
    Login = 1,
    LobbyData = 2,
    Configs = 3,
    Scenario = 4,
    GetDesicionGates =5,
    Runes =6,
    PlayerInvite =7,
    GameCreate =8,
    GameLogin =9,
    RoomCreate = 10,
    RoomStatus = 11,
    GetGameDetails =12,
    CheckActiveGame =13,
    GameServerExecuted =14,
    GameServerStatusCheck =15,
    GameServerReady =16,
    EndGame =17,
    GetCpuGame =18,
    GetAchievements =19,
    SendAchievements =20,
    LoadLanguage =21,
    Shop =22,
    Buy =23,
    SteamUserInfo =24,
    CompleteOrder =25,
    Products =26,
    PurchaseProduct =27,
    LoadRune =28,

    CheckDemo = 29,
    CheckDemoError = 30,
    UpdateTeamId = 31
}
/// <summary>
/// With implicit numbering, Development is 0, Beta is 1 and Production is 2.
/// </summary>
public enum ApiType {Development, Beta, Production }

/// <summary>
/// If you want to create an enum, make sure that there is no other enum in the project with the same name.
/// </summary>
public enum ObjectProperty {Health, MoveSpeed, Capacity, AttackSpeed, Damage, Range, PowerUp, Price,UpgradeCost, InteractionTime, ActiveIncome, PassiveIncome }
/// <summary>
/// None and Invalid are aliases of Unsetted, so all three equal zero. A comparison against any one
/// of them matches the other two, and turning zero into a string may give any of the three names.
/// </summary>
public enum PlayerType { Unsetted, Engineer, Blacksmith, Armorer, Commander, None = Unsetted, Invalid = Unsetted }
public enum GameTypes {PVP, PVE, Tutorial, Private}
public enum ProductionType { None, Processing, Burning, Cooling,Forging, Repairing, Building}
/// <summary>
/// Values count up from zero in the listed order. For example, Unsetted is 0, Oven is 8 and Ore is
/// 10. Inserting a member mid-list shifts every later value. None aliases Unsetted, so it is also
/// zero.
/// </summary>
public enum XItemTypes { 
    Unsetted, Rack, ArmorMold,Anvil, RepairHammer,ForgeHammer,RopeSource,Rope,Oven,
    OreSource, Ore, Trash, Horse, Rubbish, DisposeLever, Ladder, Ballista, Arbalet,
    Sword,Shield,Armor, Tent, EmptyBench, ShieldMold, SwordMold, ArbaletMold, CastleWall, Castle,
    Stable, ArbaletRack, ShieldRack, SwordRack, ArmorRack, ForgeHammerContainer, RepairHammerContainer,
    BallistaHead, Infantry, Archer, Cavalry, SiegeWeapon, Player, AllObjects, Commander, Engineer, Blacksmith, Armorer, SurrenderFlag, TorcheSource, Torche,
    StabilityRing, BowMold, WallMold, StackedSmallParts, StackedMediumParts, AnvilCradle, MachineHammer, None = Unsetted
}
/// <summary>
/// Numbering here differs from UnitTypes. Cavalry is 0 here but 3 in UnitTypes, so a numeric cast
/// between the two enums does not keep the names.
/// </summary>
public enum MinionTypes { Cavalry, Archer, Infantry, SiegeWeapon}
public enum ActiveObjectTypes {
     None, CastleObject, Minion, Wall, Player, PickUp
}
/// <summary>
/// None is -1, so a default IAT value is First (0), not None.
/// </summary>
public enum IAT { None = -1, First = 0, SecondStart=1, SecondEnd=2,Cancel=3, Complete=4}
public enum UnitState {
    Unsetted, Marching,Spotted,Engaged,Attacking, Idle, Moving, Dead, Exit, Ready, ExplodeDead
}
/// <summary>
/// Movement aliases Move, so both are 0.
/// </summary>
public enum RequestType { Move, Interact, Upgrade, Sell, Put, Pick, Repair, Climb, WearMinion, Drop, EndInteract,EndRepair, StartUpgrade, CancelUpgrade, CancelSell, Buy, CancelDrop, AssignMinion, Slap, PassItem, 
    SurrenderAttempt, EndClimb, Dance, Movement = Move}

public enum UIPosition {Up,Down,Left,Right, TopLeft, TopRight, BottomLeft, BottomRight,Center}
public enum WaypointType {Spawn,Slot,Wear,Exit, Unsetted, SiegeWeapon}
/// <summary>
/// Bronze starts at 0 here. ResourceLevel below puts UnSetted first, so each tier there is one
/// higher: Diamond is 3 here and 4 there.
/// </summary>
public enum XResourceTypes {Bronze, Silver, Gold, Diamond }
public enum ResourceLevel { UnSetted, Bronze, Silver, Gold, Diamond }
public enum InteractionType {None,Pick, Put, Interact, Sell, Upgrade, Move, Repair, Buy, AssignSoldier,
    MoveCharacter, FireBallista, WearMinion, SendMinion, OrderSiegeWeapon, Informatic, Climb, OneShotInteract,
InformaticNonShown, WrongWearMinion, MapMode, EndMove, InfoPanel, Forge, EndInteract, BuyPlace }
public enum IndicatorType {None, Queue, StoredObjects}
/// <summary>
/// Unsetted is -1, so a default value is Raw (0), not Unsetted.
/// </summary>
public enum ProductionGoodState { Unsetted =-1,Raw,Unready, Ready, Broken}
public enum ProcessType {Destroy_and_Create, Update}
public enum CharacterMovementState { Unsetted, Idle, Moving, Carrying }
public enum ObjectOrientation {Horizontal, Vertical}
/// <summary>
/// Carry through HammerPose take 0 to 5, and Default is set to 10. No member uses 6 to 9.
/// </summary>
public enum CharacterTopPose {Carry, Pour, Forge, Repair, BringHorse, HammerPose, Default = 10}
public enum Screens {SPLASH, LOGIN, LOBBY, GAME}
public enum RuneCategory {Commander, Engineer, Blacksmith, Armorer, Special, None}
public enum GameResult {Win, Lose, Tie}
public enum MenuState {IntroMenu,Menu, Game, Unsetted}
public enum BuildingType { None, SiegeWeapon }
public enum MoveDirection {Up, Down, Right, Left }
public enum FacingTowards {Up,Down, Left, Right}
public enum Theme { Default, Viking, Egypt}
public enum CPUGameType { OneVsCpu, FourVsCpu}
public enum QualityLevels {Low, Medium, High}
public enum GateType {Battle, Castle, Economy, Production}
/// <summary>
/// InGame aliases PLAYING, so both are 2.
/// </summary>
public enum RoomStatus { WAITING, LOOKING_FOR_GAME, PLAYING, InGame = PLAYING}
public enum MessageType { Success, Error, Info}
/// <summary>
/// Join aliases Connect, so both are 0.
/// </summary>
public enum LobbyActionType {Connect, Disconnect, ChangeType, Join = Connect}
public enum ItemActionType { None,Upgrade, Sell}
public enum AudioKey {
    None,MinionDeath,MortarballAttack, ArrowAttack, HorseDeath,
    HorseGallop, CatapultAttack, CannonballAttack, SwordAttack1,
    SwordAttack2, SwordAttack3, Pickup, Put, Carry, Drop, CastleDoorOpen,
    CastleDoorClose,Upgrade,LeverPull, Interact, HammerHit, BallistaFire, MinionDamage,
    OreMelt, HorseSigh, Repair, OvenPut,MinionReady, MinionDress, CastleDamage, InGameMusicT1, InGameMusicT2, InGameMusicT3,
    MenuMusic,CameraWoosh, Win, Lose, TrashEmpty, PGBreak,MinionWrongPut,MinionCry, CommanderDeath, Buy, Sell, Click, ClickBack, AddSoldierToQueue, Error,
    /// <summary>
    /// WearSuccess and WearFailed reuse the values of MinionDress and MinionWrongPut, so each pair
    /// names one sound key.
    /// </summary>
    WearSuccess = MinionDress, WearFailed = MinionWrongPut
}
public enum MixerKeys {MusicMixerKey, SFXMixerKey, CastleSFXMixerKey, WarSceneSFXMixerKey, UIMixerKey, EnemyCastleMixerKey}
public enum DebugColors { Info,Warning, Error, Success}
public enum FontType { Default, GameEnd, DecisionGate, Selected}
public enum ItemType { General, Video, Audio, Controls,Quit}
