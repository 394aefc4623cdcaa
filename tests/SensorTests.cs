/*
 * Tests the ray sensor along the stub observation path. One step hands the academy a PNG, setting
 * CompressionType to None on the live component makes the next step give floats, and a grey sensor
 * built by hand writes one channel. A second test calls CreateSensors repeatedly on a component
 * that was never woken and checks stacking and disposal.
 */
using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

public class SensorTests
{
    [Fact]
    public void SensorSendsItsTextureAsPngOrFloatsAsItsCompressionIsSetAtRunTime()
    {
        NeighAgent agent = AgentTests.Wake<NeighAgent>(out _);
        Example.Step(agent, 1);
        byte[] png = Assert.IsType<byte[]>(agent.LastSensorObservations[0]);
        // A PNG file opens with byte 0x89 and the letters PNG. Bytes 19 and 23 are the low bytes
        // of the big-endian width and height in the IHDR chunk.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        Assert.Equal((9, 9), (png[19], png[23]));

        agent.GetComponent<RenderRaySensorComponent>().CompressionType = SensorCompressionType.None;
        Example.Step(agent, 1);
        float[] floats = Assert.IsType<float[]>(agent.LastSensorObservations[0]);
        Assert.Equal(9 * 9 * 3, floats.Length);
        // Floats are written top row first, so pixel 4 is the top row's middle, texture (4, 8),
        // and pixel 8 * 9 + 4 is the bottom row's middle, texture (4, 0).
        Assert.Equal((2.5f / 30f, 1f), (floats[4 * 3], floats[(8 * 9 + 4) * 3]));

        RenderRaySensor grey = new RenderRaySensor(true, "Grey", SensorCompressionType.None) { M_Texture = agent.m_Texture };
        Assert.Equal(new[] { 9, 9, 1 }, grey.GetObservationSpec().Shape);
        Assert.Equal(9 * 9, grey.Write(new ObservationWriter(grey.GetObservationSpec())));
    }

    [Fact]
    public void CreateSensorsDisposesTheOldSensorAndStacksWhenAsked()
    {
        RenderRaySensorComponent component = new GameObject("Agent").AddComponent<RenderRaySensorComponent>();
        RenderRaySensor first = (RenderRaySensor)component.CreateSensors()[0];
        Assert.NotSame(first, component.CreateSensors()[0]);
        Assert.Null(first.M_Texture);

        component.ObservationStacks = 2;
        StackingSensor stacked = Assert.IsType<StackingSensor>(component.CreateSensors()[0]);
        Assert.Equal(new[] { 9, 9, 6 }, stacked.GetObservationSpec().Shape);
        component.M_Texture = new Texture2D(9, 9);
        component.M_Texture.SetPixel(0, 8, Color.white);
        ObservationWriter writer = new ObservationWriter(stacked.GetObservationSpec());
        stacked.Write(writer);
        // The older stacked frame is still zeros, so pixel 0 writes 0, 0, 0 and then the new
        // frame's white, with red at index 3.
        Assert.Equal((0f, 1f), (writer[0], writer[3]));
        component.Dispose();
        component.Dispose();
    }
}
