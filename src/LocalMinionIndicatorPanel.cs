/*
 * Spawns a red indicator for team 0 minions and a blue one otherwise, binds it to the minion and
 * stores it on LocalIndicator.
 */
using TMPro;
using UnityEngine;

public class LocalMinionIndicatorPanel : UIWindow
{
	[SerializeField] public GameObject RedIndicator;
	[SerializeField] public GameObject BlueIndicator;
	public void Create(CMinion _minion)
	{
		var indicator = Instantiate(_minion.Minion.Team == 0 ? RedIndicator : BlueIndicator,transform)
			.GetComponent<LocalMinionIndicator>();
		indicator?.Init(_minion.transform);
		_minion.LocalIndicator = indicator;
	}
}
