// Stand-in for ML-Agents' action buffers.

namespace Unity.MLAgents.Actuators;

public struct ActionSegment<T>
{
    readonly T[] m_Array;
    public ActionSegment(T[] array) { m_Array = array; }
    public T this[int index] { get => m_Array[index]; set => m_Array[index] = value; }
}

public struct ActionBuffers
{
    public ActionSegment<float> ContinuousActions { get; }
    public ActionBuffers(float[] continuousActions) { ContinuousActions = new ActionSegment<float>(continuousActions); }
}
