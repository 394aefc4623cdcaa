using System;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A SensorComponent that creates a <see cref="RenderRaySensor"/>.
/// </summary>
public class RenderRaySensorComponent : SensorComponent, IDisposable
{
    /// <summary>
    /// Null before CreateSensors and after Dispose; M_Texture throws while it is null.
    /// </summary>
    RenderRaySensor m_Sensor;

    /// <summary>
    /// The agent sets this each step to hand over its latest ray image.
    /// </summary>
    public Texture2D M_Texture
    {
        get { return m_Sensor.M_Texture; }
        set { m_Sensor.M_Texture = value; }
    }

    [SerializeField] [FormerlySerializedAs("sensorName")]
    string m_SensorName = "RenderRaySensor";

    public string SensorName
    {
        get { return m_SensorName; }
        set { m_SensorName = value; }
    }

    [SerializeField] [FormerlySerializedAs("grayscale")]
    bool m_Grayscale;

    public bool Grayscale
    {
        get { return m_Grayscale; }
        set { m_Grayscale = value; }
    }

    /// <summary>
    /// Number of frames that will be stacked before being fed to the neural network.
    /// </summary>
    [SerializeField]
    [Range(1, 50)]
    [Tooltip("Number of frames that will be stacked before being fed to the neural network.")]
    int m_ObservationStacks = 1;

    [SerializeField]
    [FormerlySerializedAs("compression")]
    SensorCompressionType m_Compression = SensorCompressionType.PNG;

    /// <summary>
    /// Whether to compress the bitmap data using PNG, or send raw data.
    /// </summary>
    public SensorCompressionType CompressionType
    {
        get { return m_Compression; }
        // Pushes the new compression type to an existing sensor immediately.
        set { m_Compression = value; UpdateSensor(); }
    }

    /// <summary>
    /// Number of frames that will be stacked.
    /// </summary>
    public int ObservationStacks
    {
        get { return m_ObservationStacks; }
        set { m_ObservationStacks = value; }
    }

    /// <summary>
    /// Creates a RenderRaySensor and returns it.
    /// </summary>
    /// <returns></returns>
    /// 
    public override ISensor[] CreateSensors()
    {
        // ML-Agents also has a top-level Dispose method that will get called if the Agent is removed.
        // If we don't call this ourselves though, the Sensor will stay around in the editor, which can cause
        // resource leak warnings. We can't rely on OnDestroy() getting called since it's undefined order relative
        // to the Agent code that accesses the sensors.
        Dispose();

        // Any previous sensor was disposed above, so each call creates a fresh one.
        m_Sensor = new RenderRaySensor(Grayscale, SensorName, m_Compression);

        // With more than one stack the agent-visible sensor is wrapped, but M_Texture still
        // reaches the inner one.
        if (ObservationStacks != 1)
        {
            return new ISensor[] { new StackingSensor(m_Sensor, ObservationStacks) };
        }

        return new ISensor[] { m_Sensor };
    }

    /// <summary>
    /// Update fields that are safe to change on the Sensor at runtime.
    /// </summary>
    internal void UpdateSensor()
    {
        // Nothing to update before CreateSensors has run.
        if (m_Sensor != null)
        {
            m_Sensor.CompressionType = m_Compression;
        }
    }

    /// <summary>
    /// Safe to call repeatedly; the second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (m_Sensor != null)
        {
            m_Sensor.Dispose();
            m_Sensor = null;
        }
    }
}
