using UnityEngine;
using Mirror;

public class Rack : Item
{
	private Equipment _equipment;
	int _equipmentCount;
	int _maxCapacity;

	/// <summary>
	/// Counts up only for the matching type and never above _maxCapacity.
	/// </summary>
	public void PlaceEquipment(XItem equipment)
	{
		if (equipment.Type == _equipment.Type)
		{
			if (_equipmentCount < _maxCapacity)
				_equipmentCount++;
		}
	}

	/// <summary>
	/// Returns the same Equipment each time and lowers the count by one.
	/// </summary>
	public Equipment TakeEquipment()
	{
		if(_equipmentCount > 0)
		{
			_equipmentCount--;
			return _equipment;
		}
		return null;
	}

	public void CancelInteraction()
	{
		
	}
}
