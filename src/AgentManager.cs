/*
 * Spawns numAgents copies of agentPrefab as children of this object in Awake and hands out the
 * shared start and goal transforms, which each spawned agent fetches through its parent.
 */
using UnityEngine;

public class AgentManager : MonoBehaviour
{

    public int numAgents = 80;
    public Transform startTransf;
    public Transform goalTransf;
    public GameObject agentPrefab;

    public Transform getStartTransf()
    {
        return startTransf;
    }

    public Transform getGoalTransf()
    {
        return goalTransf;
    }

    void Awake()
    {
        Debug.Log("Before Creation");
        for (int i = 0; i < numAgents; i++)
        {
            Instantiate(agentPrefab, transform);

        }
        Debug.Log("After Creation");
    }
}
