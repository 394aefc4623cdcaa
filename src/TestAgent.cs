/*
 * Implements a simpler ML-Agents agent that pushes a Rigidbody with forces toward a goal fetched
 * from its parent AgentManager. It observes goal and own positions plus horizontal velocity, and
 * ends an episode with reward 1 near the goal or with none after falling below local y 0.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

public class TestAgent : Agent
{
    private Rigidbody rBody;
    public Transform startTransf;
    public Transform goalTransf;
    public float forceMultiplier = 10;

    void Awake()
    {
        rBody = GetComponent<Rigidbody>();
        // Requires the parent object to carry an AgentManager; start and goal are taken from it
        // even if set in the Inspector.
        AgentManager manager = transform.parent.gameObject.GetComponent<AgentManager>();
        startTransf = manager.getStartTransf();
        goalTransf = manager.getGoalTransf();

    }

    public override void OnEpisodeBegin()
    {
        rBody.angularVelocity = Vector3.zero;
        rBody.velocity = Vector3.zero;
        transform.localPosition = startTransf.localPosition;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // Target and Agent positions
        sensor.AddObservation(goalTransf.localPosition / 10f);
        sensor.AddObservation(transform.localPosition / 10f);

        // Only x and z velocity are observed, giving eight values with the two positions.
        sensor.AddObservation(rBody.velocity.x / 10f);
        sensor.AddObservation(rBody.velocity.z / 10f);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        Vector3 controlSignal = Vector3.zero;
        controlSignal.x = actionBuffers.ContinuousActions[0];
        controlSignal.z = actionBuffers.ContinuousActions[1];

        // The two actions become a horizontal force, e.g. inputs (1, 0.5) push with (10, 0, 5) at
        // the default multiplier.
        rBody.AddForce(controlSignal * forceMultiplier);

        // Within one unit of the goal the episode ends with reward 1.
        if (Vector3.Distance(transform.localPosition, goalTransf.localPosition) < 1f)
        {
            SetReward(1f);
            EndEpisode();
        }
        else if (transform.localPosition.y < 0f) EndEpisode();

    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {

        ActionSegment<float> continuousActions = actionsOut.ContinuousActions;
        continuousActions[0] = Input.GetAxis("Horizontal");
        continuousActions[1] = Input.GetAxis("Vertical");

    }
}
