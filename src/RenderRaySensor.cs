using System;
using UnityEngine;
using UnityEngine.Serialization;
using Unity.MLAgents.Sensors;

 /// <summary>
 /// Image sensor whose pixels come from a texture assigned by the agent rather than from a camera.
 /// </summary>
 public class RenderRaySensor : ISensor, IDisposable
{
    Texture2D m_Texture;
    bool m_Grayscale;
    string m_Name;

    ObservationSpec m_ObservationSpec;
    private SensorCompressionType m_CompressionType;


    public Texture2D M_Texture
    {
        get { return m_Texture;}
        set { m_Texture = value; }
    }

    public SensorCompressionType CompressionType
    {
        get { return m_CompressionType; }
        set { m_CompressionType = value; }
    }

    public RenderRaySensor(bool grayscale, String name, SensorCompressionType compressionType)
    {
        // Placeholder texture used until the agent assigns its ray image.
        m_Texture = new Texture2D(9, 9, TextureFormat.RGB24, false);


        m_Grayscale = grayscale;
        m_Name = name;
        m_ObservationSpec = ObservationSpec.Visual(m_Texture.height, m_Texture.width, grayscale ? 1 : 3);
        m_CompressionType = compressionType;

    }


    /// <summary>
    /// Returns the sensor name. This is used as a key in a dictionary.
    /// </summary>
    /// <returns>Sensor name.</returns>
    public string GetName()
    {
        return m_Name;
    }

     /// <summary>
     /// Get the observation shape for this sensor.
     /// </summary>
     /// <returns>Observation shape.</returns>
     public ObservationSpec GetObservationSpec()
    {
        return m_ObservationSpec;
    }

    /// <summary>
    /// Return the texture encoded as PNG.
    /// </summary>
    /// <returns></returns>
    public byte[] GetCompressedObservation()
    {
        Debug.Log("Get Image");

            // Used when the compression type is PNG; encodes whatever texture is assigned at that
            // moment.
            return m_Texture.EncodeToPNG();

    }

    /// <summary>
    /// Writes out the sensor's observations as a float array.
    /// </summary>
    /// <param name="writer"></param>
    public int Write(ObservationWriter writer)
    {
        Debug.Log("Writing");
        // Used for uncompressed observations; grayscale writes one channel, otherwise three.
        return writer.WriteTexture(m_Texture, m_Grayscale);

    }

    /// <summary>
    /// Update the sensor's internal representation of the observation.
    /// Will be called at least once after <see cref="Reset"/> is called.
    /// </summary>
    public void Update() {}

    /// <summary>
    /// ML-Agents will always call Reset() on sensors at the beginning of an episode.
    /// </summary>
    public void Reset() {}

    /// <summary>
    /// Return the compression type being used.
    /// </summary>
    /// <returns></returns>
    public CompressionSpec GetCompressionSpec()
    {
        return new CompressionSpec(m_CompressionType);
    }

    /// <summary>
    /// Get the built-in sensor type. This is used to provide additional functionality in the Editor or communications
    /// when using a Policy.
    /// </summary>
    /// <returns></returns>
    public BuiltInSensorType GetBuiltInSensorType()
    {
        // Reported as a render-texture sensor type for Editor and communication purposes.
        return BuiltInSensorType.RenderTextureSensor;
    }


    public void Dispose()
    {
        if (m_Texture != null)
        {
            // Only drops the reference; the texture object itself is not destroyed here.
            m_Texture = null;
        }
    }
}
