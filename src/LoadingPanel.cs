/*
 * Fills the loading screen with one card per player. CreatePlayer picks a team-colored background,
 * the teammate or opponent container, a victory-count frame, a character icon and two rune
 * sprites. It then instantiates and initializes a PlayerToLoad prefab. The prefab and both
 * backgrounds are loaded in Awake, so CreatePlayer relies on Awake having run.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : UIWindow
{
	[SerializeField] private GameObject _teammateContainer;
	[SerializeField] private GameObject _opponentContainer;
	
	private GameObject _playerToLoadPrefab;
	private Sprite _redBg, _blueBg;
	private bool _isInitComplete = false;
	private string loadingUIPath = "2D/LoadingScreen/";

	private void Awake()
	{
		_playerToLoadPrefab = Resources.Load<GameObject>("Shared/Ui/PlayerToLoad");
		_redBg = Resources.Load<Sprite>(loadingUIPath + "red");
		_blueBg = Resources.Load<Sprite>(loadingUIPath + "blue");
	}

	public override void OnEnable()
	{
		if (!_isInitComplete)
		{
			_isInitComplete = true;
		}

		base.OnEnable();
	}

	private void TestCreate()
	{
	}

	public void CreatePlayer(int playerTeam, int team, PlayerType playerType, string playerNickname, int victoryCount, RuneData rune1, RuneData rune2)
	{
		Sprite bg;
		// Team 0 gets the red background, and every other team value gets blue.
		if (team == 0)
		{
			bg = _redBg;
		}
		else
		{
			bg = _blueBg;
		}

		Sprite frame;
		Sprite charIcon;
		Sprite tier1;
		Sprite tier2;
		Transform container;
		
		// Players whose team matches the viewer's playerTeam go in the teammate container.
		if (team == playerTeam)
		{
			container = _teammateContainer.transform;
		}
		else
		{
			container = _opponentContainer.transform;
		}
		
		frame = GetFrame(victoryCount);
		// E.g. PlayerType.Commander loads 2D/Icons/Characters/commander.
		charIcon = Resources.Load<Sprite>("2D/Icons/Characters/" + playerType.ToString().ToLower());
		tier1 = GetSpriteForRune(rune1);
		tier2 = GetSpriteForRune(rune2);

		PlayerToLoad ptl = Instantiate(_playerToLoadPrefab, container).GetComponent<PlayerToLoad>();
		if (ptl == null) return;
		ptl.Init(bg, charIcon, frame, playerNickname, victoryCount.ToString(), tier1 , tier2);
	}

	private Sprite GetSpriteForRune(RuneData data)
	{
		// A missing rune shows the unselected placeholder.
		if (data == null)
		{
			return Resources.Load<Sprite>("2D/Runes/unselected"); 
		}

		return Resources.Load<Sprite>("2D/Runes/" + (data.PLAYER_TYPE) + "/" + data.TYPE.Clean());
	}

	/// <summary>
	/// Up to 10 wins gives no frame, 11–25 bronze, 26–35 silver, 36–50 gold, 51–100 diamond and
	/// above 100 special; e.g. 30 wins loads 2D/LoadingScreen/silver.
	/// </summary>
	private Sprite GetFrame(int victoryCount)
	{
		if (victoryCount <= 10)
			return null;
		
		string _returnStr = loadingUIPath;

		if (victoryCount <= 25)
			_returnStr += "bronze";
		else if (victoryCount <= 35)
			_returnStr += "silver";
		else if (victoryCount <= 50)
			_returnStr += "gold";
		else if(victoryCount <= 100)
			_returnStr += "diamond";
		else
			_returnStr += "special";

		return Resources.Load<Sprite>(_returnStr);
	}
}
