/*
 * Xunit tests that build the example scene with Example.BuildScene, wake it and drive agents
 * through the static Input state and Example.Step. Input, the academy's agent list and the woken
 * component list are static and are never emptied of earlier scenes, so agents from earlier tests
 * keep stepping alongside the one under test. Wake clears the input first, and the assembly
 * attribute runs the tests one at a time.
 */
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AgentTests
{
    /// <summary>
    /// The type check builds the scene whose prefab carries T, so GetComponent&lt;T&gt; finds the
    /// agent.
    /// </summary>
    internal static T Wake<T>(out Transform root) where T : Agent
    {
        Input.axes.Clear();
        Input.buttons.Clear();
        root = Example.BuildScene(typeof(T) == typeof(NeighAgent)).transform;
        root.gameObject.SetActive(true);
        return root.Find("AgentManager").GetChild(0).GetComponent<T>();
    }

    static Agent Wake(bool neighAgent, out Transform root) =>
        neighAgent ? Wake<NeighAgent>(out root) : Wake<TestAgent>(out root);

    [Fact]
    public void ManagerSpawnsItsAgentsWithItsStartAndGoal()
    {
        Wake<TestAgent>(out Transform root);
        Transform manager = root.Find("AgentManager");
        Assert.Equal(manager.GetComponent<AgentManager>().numAgents, manager.childCount);
        for (int i = 0; i < manager.childCount; i++)
        {
            TestAgent agent = manager.GetChild(i).GetComponent<TestAgent>();
            Assert.Same(root.Find("Start"), agent.startTransf);
            Assert.Same(root.Find("Goal"), agent.goalTransf);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ReachingTheGoalGivesRewardOneAndStartsAgain(bool neighAgent)
    {
        Agent agent = Wake(neighAgent, out Transform root);
        Input.axes["Vertical"] = 1;
        Example.Step(agent, 100);
        // Reward 1 is read after the episode ended, so this relies on the stub keeping the
        // cumulative reward through EndEpisode. Step stops at that first episode.
        Assert.Equal(1f, agent.GetCumulativeReward());
        Assert.Equal(1, agent.CompletedEpisodes);
        Assert.True(Vector3.Distance(root.Find("Start").localPosition, agent.transform.localPosition) < 0.01f);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FallingOffTheGroundEndsTheEpisodeWithNoReward(bool neighAgent)
    {
        Agent agent = Wake(neighAgent, out _);
        Input.axes["Horizontal"] = 1;
        Example.Step(agent, 100);
        // Moving along +x, the agent leaves the ground at x = 4, long before the wall at x = 13.5.
        Assert.Equal(0f, agent.GetCumulativeReward());
        Assert.Equal(1, agent.CompletedEpisodes);
    }

    [Fact]
    public void JumpStartsOnlyWhenGrounded()
    {
        NeighAgent grounded = Wake<NeighAgent>(out _);
        NeighAgent ungrounded = Wake<NeighAgent>(out _);
        // A zero mask matches no box in the stub's physics queries, so no ground check made with
        // it can succeed.
        ungrounded.Ground = 0;
        Input.buttons.Add("Jump");
        Example.Step(grounded, 1);
        // Both scenes' agents share the academy, so this one step moves both, and each started at
        // y = 1.
        Assert.True(grounded.transform.position.y > 1.1f);
        Assert.Equal(1f, ungrounded.transform.position.y);
    }

    [Fact]
    public void NeighAgentSeesGoalPositionSpeedAndItsRayImage()
    {
        NeighAgent agent = Wake<NeighAgent>(out Transform root);
        Example.Step(agent, 1);
        Assert.Equal(new[] { 0, 0.1f, 0.8f, 0, 0.1f, 0, 0, 0 }, agent.LastVectorObservations);
        // Texture row 0 is the bottom one, so (4, 8) is the middle of the top row of the 9 × 9
        // image and (4, 0) is the middle of the bottom row.
        Color hit = agent.m_Texture.GetPixel(4, 8), missed = agent.m_Texture.GetPixel(4, 0);
        Assert.Equal(2.5f / 30f, hit.r, 5);
        Assert.Equal(Color.white, missed);
        Assert.Same(agent.m_Texture, agent.GetComponent<RenderRaySensorComponent>().M_Texture);
        Transform manager = root.Find("AgentManager");
        NeighAgent lastWoken = manager.GetChild(manager.childCount - 1).GetComponent<NeighAgent>();
        Assert.Same(lastWoken.m_Texture, root.Find("ScreenPlane").GetComponent<Renderer>().material.mainTexture);
    }

    [Fact]
    public void HeuristicTurnsAxesAndJumpIntoActions()
    {
        NeighAgent neighAgent = Wake<NeighAgent>(out _);
        TestAgent testAgent = Wake<TestAgent>(out _);
        Input.axes["Horizontal"] = 0.5f;
        Input.axes["Vertical"] = -1;
        Input.buttons.Add("Jump");
        // The stub's ActionBuffers keeps these arrays rather than copies, so Heuristic's writes
        // show up in them.
        float[] neighActions = new float[3], testActions = new float[2];
        neighAgent.Heuristic(new ActionBuffers(neighActions));
        testAgent.Heuristic(new ActionBuffers(testActions));
        Assert.Equal(new[] { 0.5f, -1, 1 }, neighActions);
        Assert.Equal(new[] { 0.5f, -1 }, testActions);
    }
}
