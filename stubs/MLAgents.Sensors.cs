// Stand-in for ML-Agents' sensors, observation writer and stacking sensor.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.MLAgents.Sensors;

public enum SensorCompressionType { None, PNG }

public enum BuiltInSensorType { RenderTextureSensor }

public struct CompressionSpec
{
    public SensorCompressionType SensorCompressionType { get; }
    public CompressionSpec(SensorCompressionType sensorCompressionType) { SensorCompressionType = sensorCompressionType; }
}

public struct ObservationSpec
{
    public int[] Shape { get; private set; }
    public static ObservationSpec Visual(int height, int width, int channels) => new ObservationSpec { Shape = new[] { height, width, channels } };
}

public interface ISensor
{
    ObservationSpec GetObservationSpec();
    int Write(ObservationWriter writer);
    byte[] GetCompressedObservation();
    void Update();
    CompressionSpec GetCompressionSpec();
}

public abstract class SensorComponent : MonoBehaviour
{
    public abstract ISensor[] CreateSensors();
}

public class ObservationWriter
{
    internal readonly float[] data;
    public ObservationWriter(ObservationSpec spec) { data = new float[spec.Shape.Aggregate(1, (size, dimension) => size * dimension)]; }
    public float this[int index] { get => data[index]; set => data[index] = value; }

    // Pixels go in the PNG's order; grey is the mean of r, g and b.
    public int WriteTexture(Texture2D texture, bool grayScale)
    {
        int i = 0;
        foreach (Color c in texture.PixelsTopRowFirst())
            if (grayScale) data[i++] = (c.r + c.g + c.b) / 3f;
            else { data[i++] = c.r; data[i++] = c.g; data[i++] = c.b; }
        return i;
    }
}

/// <summary>
/// Takes any number of observations without a declared size, unlike ML-Agents, whose VectorSensor
/// is built with a size and pads or truncates to it.
/// </summary>
public class VectorSensor
{
    internal readonly List<float> observations = new List<float>();
    public void AddObservation(float observation) => observations.Add(observation);
    public void AddObservation(Vector3 observation) => observations.AddRange(new[] { observation.x, observation.y, observation.z });
}

// Observation of the last N frames of the wrapped sensor, each pixel's channels frame after frame.
public class StackingSensor : ISensor
{
    readonly ISensor m_WrappedSensor;
    readonly Queue<float[]> m_Frames = new Queue<float[]>();
    readonly ObservationSpec m_ObservationSpec;

    public StackingSensor(ISensor wrapped, int numStackedObservations)
    {
        m_WrappedSensor = wrapped;
        int[] shape = wrapped.GetObservationSpec().Shape;
        m_ObservationSpec = ObservationSpec.Visual(shape[0], shape[1], shape[2] * numStackedObservations);
        int size = shape[0] * shape[1] * shape[2];
        for (int i = 0; i < numStackedObservations; i++) m_Frames.Enqueue(new float[size]);
    }

    public ObservationSpec GetObservationSpec() => m_ObservationSpec;

    public int Write(ObservationWriter writer)
    {
        ObservationWriter frame = new ObservationWriter(m_WrappedSensor.GetObservationSpec());
        m_WrappedSensor.Write(frame);
        m_Frames.Dequeue();
        m_Frames.Enqueue(frame.data);
        int channels = m_WrappedSensor.GetObservationSpec().Shape[2], i = 0;
        for (int pixel = 0; pixel < frame.data.Length / channels; pixel++)
            foreach (float[] stacked in m_Frames)
                for (int c = 0; c < channels; c++) writer[i++] = stacked[pixel * channels + c];
        return i;
    }

    public byte[] GetCompressedObservation() => null;
    public void Update() => m_WrappedSensor.Update();
    /// <summary>
    /// Always None here, whatever the wrapped sensor uses, whereas ML-Agents' stacking sensor
    /// reports the wrapped sensor's compression.
    /// </summary>
    public CompressionSpec GetCompressionSpec() => new CompressionSpec(SensorCompressionType.None);
}
