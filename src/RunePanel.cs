/*
 * Builds and tracks the rune buttons for one category. Start or EnableAll, whichever comes first,
 * fills the container with one disabled CRune per matching rune record. The window then enables,
 * disables or counts those buttons as the selection changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RunePanel : MonoBehaviour
{
	public List<CRune> Runes = new List<CRune>();
	public RuneCategory PanelType;
	public GameObject RuneContainer;
	public Image CharacterIcon;
	public int SelectionLimit;
	private RuneWindow _window;
	private bool _dataLoaded;

	private void Start()
	{
		LoadData();
	}

	private void LoadData()
	{
		// Loading runs only once because Runes is never cleared, so a second pass would add every
		// rune twice.
		if (_dataLoaded)
			return;
		// destroy all runes in panel first to reset data
		// create runes with data
		var characterIconSprite = Resources.Load<Sprite>("2D/Runes/CharacterIcons/" + PanelType.ToString().ToLower());
		// The match is an exact string compare with the enum name: PanelType Engineer keeps
		// records whose PLAYER_TYPE is "Engineer". The icon path above uses the lowercase name
		// instead.
		var datas = Singleton<CRuneHelper>.Instance.Runes.Where(x => x.PLAYER_TYPE == PanelType.ToString()).ToList();
		_window = FindObjectOfType<RuneWindow>();
		CharacterIcon.sprite = characterIconSprite;
		
		// Old children are removed before the new set is built, so the container holds only the
		// runes from this load.
		foreach (Transform t in RuneContainer.transform)
			Destroy(t.gameObject);
		foreach (var data in datas)
		{
			var go = Instantiate(Resources.Load<GameObject>("Shared/Ui/MainMenu/Rune"));
			go.transform.SetParent(RuneContainer.transform);
			go.transform.localScale = Vector3.one;
			go.gameObject.SetActive(true);
			go.GetComponent<CRune>().SetData(data, this);
			go.GetComponent<CRune>().SetImage(false);
			go.GetComponent<CRune>().Disable();
			Runes.Add(go.GetComponent<CRune>());
		}

		// The Special panel allows one pick and every other category allows two.
		SelectionLimit = PanelType == RuneCategory.Special ? 1 : 2;
		_dataLoaded = true;
	}

	// disable the rest on confirm
	public void DisableOtherRunes()
	{
		// ToList takes a snapshot, so only the runes unselected at confirm time are disabled.
		foreach (var rune in Runes.Where(x => !x.Selected).ToList())
			rune.Disable();
	}

	// enable all on remove
	public void EnableAll()
	{
		LoadData();

		foreach (var rune in Runes)
			rune.Enable();
	}

	public void DisableAll()
	{
		foreach (var rune in Runes)
			rune.Disable();
	}

	public int GetSelectedCount()
	{
		return Runes.Count(x => x.Selected);
	}
}
