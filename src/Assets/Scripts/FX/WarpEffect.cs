/*
 * Stretches one pooled warp effect between the first two targets, which must both exist: spawned
 * 50 units above targets[0], turned toward the point 50 units above targets[1], scaled by their
 * distance over 100, then moved to that second point.
 */
using UnityEngine;
using System.Collections.Generic;
public class WarpEffect : AbilityEffect
{

	public Transform warpEffect;

	public override void Play(List<Card> targets, Card source){

		base.Play (targets, source);

		Vector3 position = targets[0].transform.position;
		position.y += 50;

		// Example: targets 200 units apart give a uniform scale of 2.
		float distance = (targets[0].transform.position - targets[1].transform.position).magnitude;

		Transform w = PrefabPool.Spawn (warpEffect, position, Quaternion.identity, null);

		position = targets[1].transform.position;
		position.y += 50;

		w.LookAt (position);
		w.localScale = Vector3.one*(distance/100);
		w.position = position;
    }
}
