// Stand-in for ML-Agents: agents stepped by the academy, whose only policy is the agent's own Heuristic.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents;

public class Academy
{
    public static Academy Instance { get; } = new Academy();
    internal readonly List<Agent> agents = new List<Agent>();

    public void EnvironmentStep()
    {
        // Every agent decides on every step here, whereas in ML-Agents an agent acts only when a
        // decision or action is requested.
        foreach (Agent agent in agents.ToArray()) agent.Step();
    }
}

public abstract class Agent : MonoBehaviour
{
    ISensor[] m_Sensors;
    float m_Reward;
    float m_CumulativeReward;
    public int numContinuousActions;
    public int CompletedEpisodes { get; private set; }
    public List<float> LastVectorObservations { get; private set; }
    public object[] LastSensorObservations { get; private set; }

    public virtual void Initialize() { }
    public virtual void OnEpisodeBegin() { }
    public virtual void CollectObservations(VectorSensor sensor) { }
    public virtual void OnActionReceived(ActionBuffers actions) { }
    public virtual void Heuristic(in ActionBuffers actionsOut) { }

    protected virtual void OnEnable()
    {
        Initialize();
        m_Sensors = gameObject.GetComponents<SensorComponent>().SelectMany(component => component.CreateSensors()).ToArray();
        OnEpisodeBegin();
        Academy.Instance.agents.Add(this);
    }

    public float GetCumulativeReward() => m_CumulativeReward;

    public void SetReward(float reward)
    {
        m_CumulativeReward += reward - m_Reward;
        m_Reward = reward;
    }

    /// <summary>
    /// The cumulative reward is kept here, unlike ML-Agents, which sets it to zero when the episode
    /// ends.
    /// </summary>
    public void EndEpisode()
    {
        CompletedEpisodes++;
        OnEpisodeBegin();
    }

    internal void Step()
    {
        VectorSensor vectorSensor = new VectorSensor();
        CollectObservations(vectorSensor);
        LastVectorObservations = vectorSensor.observations;
        LastSensorObservations = m_Sensors.Select(Observe).ToArray();
        ActionBuffers actions = new ActionBuffers(new float[numContinuousActions]);
        m_Reward = 0;
        Heuristic(in actions);
        OnActionReceived(actions);
    }

    static object Observe(ISensor sensor)
    {
        sensor.Update();
        if (sensor.GetCompressionSpec().SensorCompressionType == SensorCompressionType.PNG)
            return sensor.GetCompressedObservation();
        ObservationWriter writer = new ObservationWriter(sensor.GetObservationSpec());
        sensor.Write(writer);
        return writer.data;
    }
}
