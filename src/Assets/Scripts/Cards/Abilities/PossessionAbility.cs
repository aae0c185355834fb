/*
 * Resurrects the second target and strips its equipment unless keepsEquipment is set. It then adds
 * the target to this card's container, or to the previous one when this card is in limbo.
 */
using UnityEngine;
public class PossessionAbility : TriggeredAbility {
  public bool keepsEquipment;
  public override void Resolve(Card[] targets, int optionalParameter) {
    Card target = targets[1];
    target.Ressurect(true);
    if(!keepsEquipment) {
      Troop tr = target as Troop;
      if(tr) {
        tr.UnequipAll();
      } else {
        Debug.LogError("Target isn't a troop");
      }
    } else {
      Debug.LogWarning("Problems for equipment");
    }
    CardContainer cc = (card.container.type == ContainerType.LIMBO ? card.previousContainer : card.container);
    cc.AddCard(target);

    base.Resolve(new Card[] { target }, optionalParameter);
  }
}
