using UnityEngine;
using UnityEngine.AI;


public class SimpleNavMeshAgent : MonoBehaviour {
	public Transform target;
	UnityEngine.AI.NavMeshAgent agent;

	// Use this for initialization
	void Start () {
		agent = GetComponent<UnityEngine.AI.NavMeshAgent> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Re-targets every frame so a moving target is followed.
		agent.SetDestination (target.position);
	}
}
