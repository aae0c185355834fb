/*
 * Copies the inspector-assigned hive deck list into Game.hiveDecks on Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class HiveDecks : MonoBehaviour
{
    public List<CardIDContainer> hiveDecks = new List<CardIDContainer>();
    private void Awake() { Game.hiveDecks = hiveDecks; }
}
