/*
 * Spawns spawnedCount cards from the current wave's hive deck into its own hive container. This
 * happens only when its own revealed card triggered it and is the first target.
 */
using UnityEngine;
public class TriggeredSpawnAbility : TriggeredAbility {
  public int spawnedCount = 1;

  public override void Resolve(Card[] targets, int optionalParameter) {
    if(targets.Length <= 0 || targets[0] != card) return;

    if(PhotonNetwork.isMasterClient) {
      HiveContainer container = card.container as HiveContainer;
      if(!container) container = card.previousContainer as HiveContainer;
      if(!container) {
        Debug.LogError("HiveContainer not found", this);
        return;
      }

      for(int i = 0; i < spawnedCount; i++) {
        // Wave 1 draws from hiveDecks[0], so the wave number is one-based.
        container.AddCard(Game.hiveDecks[Game.wave - 1].GetTopCard());
      }
    }
  }

  protected override bool OnTriggered(object data, Notification n) {
    if(!card.revealed) { return false; }
    PhotonView pv = data as PhotonView;
    return pv.GetComponent<Card>() == card ? base.OnTriggered(data, n) : false;
  }
}
