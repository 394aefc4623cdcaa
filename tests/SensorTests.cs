using Unity.MLAgents.Sensors;
using UnityEngine;
using Xunit;

public class SensorTests
{
    [Fact]
    public void CreateSensorsGivesAFreshSensorAndStacksWhenAsked()
    {
        RenderRaySensorComponent component = new GameObject("Agent").AddComponent<RenderRaySensorComponent>();
        RenderRaySensor first = (RenderRaySensor)component.CreateSensors()[0];
        ISensor second = component.CreateSensors()[0];
        Assert.NotSame(first, second);
        Assert.Null(first.M_Texture);

        component.ObservationStacks = 2;
        ISensor stacked = Assert.IsType<StackingSensor>(component.CreateSensors()[0]);
        Assert.Equal(6, stacked.GetObservationSpec().Shape[2]);
    }
}
