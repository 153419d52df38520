/*
 * A SpacemanAI variant whose Start only runs the base Start.
 */
using UnityEngine;

public class SpacemanAIPatroller : SpacemanAI {
	public SpacemanAIPatroller(){}
	public override void Start () {
		base.Start();
	}
}
