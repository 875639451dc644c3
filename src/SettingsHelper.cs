/*
 * Inspector-configured values for network, controls, ballista, camera, layers, materials and game
 * sizes, read through the singleton. TeamCount drives the per-team loops that create castles and
 * team records.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsHelper : Singleton<SettingsHelper>
{
	[Header("DEBUG")]
	public bool isDebugMode;

	[Header("NETWORK")]
	public int TickRate;
	public string ServerIp;
	public ushort Port;
	public int MaxConnection;
	/// <summary>
	/// Mirror's setting for how spawned players are placed.
	/// </summary>
	public Mirror.PlayerSpawnMethod SpawnMethod;
	public float ReconnectTimeout;
	public int ReconnectCount;

	// Mirror synced network
	[Space(10f)]
	[Header("NetworkObjects")]
	public GameObject Player;
	/// <summary>
	/// Network object prefabs listed alongside the player prefab.
	/// </summary>
	public List<GameObject> Objects;

	[Header("PLAYER CONTROLS")]
	public float ObjectPickUpDistance;
	[Header("CONTROLS")]
	public float ButtonHoldTime = 3f;
	public float ButtonHoldActivationTime = 0.5f;

	[Header("BALLISTA PROPERTIES")]
	public float BallistaRotationSensitivity;
	public float BallistaRange;
	public float BallistaVerticalRestriction;
	public float BallistaHorizontalRestriction;
	public float BallistaTrajectoryWidth;

	[Header("GRID PROPERTIES")]
	public int CellSize;

	[Header("CAMERA SETTINGS")]
	public Vector3 zoomedOutCameraPos;
	public Vector3 zoomedOutCameraRot;
	public float zoomedOutFov;
	public float CameraMoveSpeed;
	public float CameraMoveRightLimit;
	public float CameraMoveLeftLimit;

	[Header("LAYERS")]
	public LayerMask FloorMask;
	public LayerMask InteractableLayer;
	/// <summary>
	/// Lists of layer masks, configured in the inspector.
	/// </summary>
	public List<LayerMask> CastleEntranceLayers;
	public List<LayerMask> PlayerRoleLayers;

	[Header("TIMES")]
	public float StunTime;

	[Header("TAGS & LAYERS")]
	public List<LayerMask> TeamLayers;
	public List<LayerMask> CommanderLayers;
	public List<string> SiegeWeaponTags;

	[Header("GRID")]
	public float GridDimensions;

	[Header("UI ELEMENTS")]
	public GameObject IndicatorPanel;
	public Canvas mainCanvas;
	public Transform PersistentPanel;
	public GameObject MinionPanel;

	[Header("MATERIALS")]
	public Material NegativeMaterial;
	public Material PositiveMaterial;
	public Material TrajectoryMaterial;
	public Material PackageMaterial;
	public Material TransparentMaterial;
	public Material OpaqueMaterial;
	public Material[] MatterMaterials;

	[Header("RACK")]
	public int RackCapacity;

	[Header("CASTLE PROPERTIES")]
	public int CastleHealth;

	[Header("Game Properties")]
	public int TeamPlayerCount;

	/// <summary>
	/// Loops over teams run from 0 to TeamCount - 1. Castle and surrender pairing elsewhere assumes
	/// two teams.
	/// </summary>
	public int TeamCount;
	/// <summary>
	/// Transforms kept for castle placement.
	/// </summary>
	public List<Transform> CastlePositions;

	public LayerMask NpcDeadLayer;
}
