/*
 * Hits the first lane troop only if it has equipment. Damage is multiplied by the equipment count
 * and dealt to the troop and each of its items, then restored, and every item is burned.
 */
using System.Collections.Generic;

public class ShockerAbility : TriggeredDamageAbility {
  public override void Resolve(Card[] targets, int optionalParameter) {
    FindTarget();
    if(this.targets != null && this.targets.Count > 0) {
      Troop chosenTarget = this.targets[0] as Troop;
      List<Card> cardsAffected = new List<Card>();
      if(chosenTarget && chosenTarget.equipment.Count > 0) {
        foreach(Card equipment in chosenTarget.equipment) {
          cardsAffected.Add(equipment);
        }
        cardsAffected.Add(chosenTarget);
        List<ItemCard> chosenTargetEquipment = new List<ItemCard>(chosenTarget.equipment);
        int baseDamage = damage;
        // For example, 2 damage with three items deals 6 to each of the four cards.
        damage *= chosenTarget.equipment.Count;
        this.targets = cardsAffected;
        base.Resolve(this.targets.ToArray(), optionalParameter);
        damage = baseDamage;
        while(chosenTargetEquipment.Count > 0) {
          chosenTargetEquipment[0].Burn();
          chosenTargetEquipment.RemoveAt(0);
        }
      }
    }
  }
}
