/*
 * Equipped item that hooks its troop's next attack. Before the attack, the master client reveals
 * the last card of the defending hive if the attack would hurt it. On the attack, the item plays
 * effects, damages that card and burns itself. Both handlers unhook on their first call, and the
 * end of a combat fight detaches any hooks still attached.
 */
using UnityEngine;

public class SparkTorrentAbility : Ability, IEventListener {
  public AbilityEffect damageFX;
  /// <summary>
  /// Troop the hooks were attached to, kept so Notify can detach them; null once cleared.
  /// </summary>
  private Card troop;

  void Start() {
    NotificationCenter.AddListener(this, Notification.COMBAT_FIGHT_ENDED);
  }

  void OnDestroy() {
    NotificationCenter.RemoveListener(this, Notification.COMBAT_FIGHT_ENDED);
  }

  public override void Resolve(Card[] targets, int optionalParameter) {
    try {
      ItemCard item = this.card as ItemCard;
      troop = item.equipee;
      troop.OnAttack += OnAttack;
      troop.OnBeforeAttack += OnBeforeAttack;
      // Targets are replaced by the equipped troop for the base resolution; if anything above
      // throws, the original targets pass through unchanged.
      targets = new Card[]{troop};
    } catch (System.Exception e) {
      Debug.LogException(e);
    }
    base.Resolve(targets, optionalParameter);
  }

  bool OnBeforeAttack(ProcCtx ctx) {
    ctx.source.OnBeforeAttack -= OnBeforeAttack;
    if (PhotonNetwork.isMasterClient) {
      try {
        HiveContainer enemyHive = ctx.target.container as HiveContainer;
        // The splash goes to the hive's last card, and only when the hive holds two or more cards.
        if (enemyHive.Count >= 2) {
          Card otherCard = enemyHive[enemyHive.Count - 1];
          // Reveal only if damage, clamped at zero, still exceeds the card's armor: damage 3
          // against armor 1 leaves 2 and reveals, while armor 3 leaves 0 and does not.
          int dmg = Mathf.Max(0, ctx.source.damage);
          dmg -= otherCard.armorValue;
          if (dmg > 0) {
            otherCard.StartCoroutine(otherCard.Reveal(true, true));
          }
        }
      } catch (System.Exception e) {
        Debug.LogException(e);
      }
    }
    return true;
  }

  bool OnAttack(ProcCtx ctx) {
    try {
      ctx.source.OnAttack -= OnAttack;
      if (damageFX) {
        damageFX.Play(ctx.target, ctx.source);
      }
      HiveContainer enemyHive = ctx.target.container as HiveContainer;
      if (enemyHive.Count >= 2) {
        Card otherCard = enemyHive[enemyHive.Count - 1];
        if (PhotonNetwork.isMasterClient) {
          // Only the master client applies damage; the effect plays on every client.
          otherCard.TakeDamage(ctx.source, true);
        }
        if (damageFX) {
          damageFX.Play(otherCard, ctx.source);
        }
      }
      if (PhotonNetwork.isMasterClient) {
        card.Burn();
      }
    } catch (System.Exception e) {
      Debug.LogException(e);
    }
    return true;
  }

  public void Notify(Notification n, object data) {
    // Any fight end detaches whichever handlers are still hooked, so an unused attack does not
    // carry into later fights.
    if (troop) {
      troop.OnBeforeAttack -= OnBeforeAttack;
      troop.OnAttack -= OnAttack;
      troop = null;
    }
  }
}
