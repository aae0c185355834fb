using UnityEngine;
/// <summary>
/// Heal the equipped unit 1/2 hp
/// </summary>
public class SelfHealing : Healing {
	public override void Resolve(Card[] targets, int optionalParameter){
		ItemCard item = card as ItemCard;
		if(!item) { //this ability is for items
			Debug.LogError("This ability should be on an Item");
			return;
		}
		
		//function for how much healing
		healingAmount = Mathf.CeilToInt(item.equipee.hp / 2f);
		//heal the attached card
		base.Resolve(new Card[]{item.equipee}, optionalParameter);
	}
}
