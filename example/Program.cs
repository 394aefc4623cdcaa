/*
 * Builds a scene of ground, a wall, start and goal markers, a screen plane and an agent manager
 * holding an agent prefab, wakes it, and drives the manager's first child through walking, jumping
 * and falling phases by setting the static Input state between batches of steps. BuildScene is
 * shared with the tests and varies only the prefab's components between the two agent kinds. Step
 * runs the academy before physics on each tick. Each phase clears Input, which is global, so a
 * held axis or button does not carry into the next phase.
 */
using System;
using System.IO;
using System.Linq;
using Unity.MLAgents;
using UnityEngine;

// The host's part: builds the scene in code, wakes it, holds keys and steps the academy and physics.
public static class Example
{
    public const int GroundLayer = 8;

    public static GameObject BuildScene(bool neighAgent)
    {
        GameObject root = new GameObject("Scene");
        Add("ScreenPlane", root, Vector3.zero).AddComponent<Renderer>();
        GameObject start = Add("Start", root, new Vector3(0, 1, 0));
        GameObject goal = Add("Goal", root, new Vector3(0, 1, 8));
        // The ground box spans x −4..4, y −1..0 and z −6..10, so Start and Goal sit one unit above
        // its top, where the stub character controller stands bodies. Walking along +x leaves the
        // ground at x = 4, well short of the wall at x = 13.5, which stays on layer 0.
        GameObject ground = Add("Ground", root, new Vector3(0, -0.5f, 2));
        ground.layer = GroundLayer;
        ground.AddComponent<BoxCollider>().size = new Vector3(8, 1, 16);
        Add("Wall", root, new Vector3(14, 2, 0)).AddComponent<BoxCollider>().size = new Vector3(1, 4, 20);

        // The prefab is kept out of root's hierarchy, so root.SetActive(true) does not wake the
        // prefab's own components.
        GameObject prefab = new GameObject("Agent");
        Add("GroundChecker", prefab, new Vector3(0, -1, 0));
        if (neighAgent)
        {
            prefab.AddComponent<CharacterController>();
            NeighAgent agent = prefab.AddComponent<NeighAgent>();
            agent.Ground = 1 << GroundLayer;
            // << binds tighter than |, so this is 256 | 1 = 257: the ground's layer 8 plus the
            // wall's layer 0.
            agent.raycastMask = 1 << GroundLayer | 1;
            agent.debugTexture = true;
            agent.numContinuousActions = 3;
            prefab.AddComponent<RenderRaySensorComponent>();
        }
        else
        {
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<TestAgent>().numContinuousActions = 2;
        }

        AgentManager manager = Add("AgentManager", root, Vector3.zero).AddComponent<AgentManager>();
        manager.numAgents = 3;
        manager.startTransf = start.transform;
        manager.goalTransf = goal.transform;
        manager.agentPrefab = prefab;
        return root;
    }

    static GameObject Add(string name, GameObject parent, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    // Steps until the watched agent ends an episode, or for the given number of steps.
    public static void Step(Agent watched, int steps)
    {
        int episodes = watched.CompletedEpisodes;
        // The loop ends as soon as CompletedEpisodes changes, which leaves the agent just after
        // its reset.
        for (int i = 0; i < steps && watched.CompletedEpisodes == episodes; i++)
        {
            Academy.Instance.EnvironmentStep();
            Physics.Simulate(Time.deltaTime);
        }
    }

    static void Main(string[] args)
    {
        // With no argument this gives null, which differs from "TestAgent", so the NeighAgent
        // scene is the default.
        bool neighAgent = args.FirstOrDefault() != "TestAgent";
        GameObject root = BuildScene(neighAgent);
        root.SetActive(true);
        Transform manager = root.transform.Find("AgentManager");
        Agent agent = manager.GetChild(0).GetComponent<Agent>();

        void Report(string phase)
        {
            Console.WriteLine($"== {phase}: the manager holds {manager.childCount} agents; the first is at {agent.transform.position}");
            Console.WriteLine($"   last vector observations: {string.Join(" ", agent.LastVectorObservations.Select(o => o.ToString("F2")))}");
            Console.WriteLine($"   cumulative reward: {agent.GetCumulativeReward()}, completed episodes: {agent.CompletedEpisodes}");
            Texture2D image = agent.GetComponent<RenderRaySensorComponent>()?.M_Texture;
            if (image != null) Console.WriteLine($"   ray image handed to its sensor: {image.width}x{image.height}");
        }

        Input.axes["Vertical"] = 1;
        Step(agent, 100);
        Input.axes.Clear();
        Report("walk to the goal");
        if (neighAgent)
        {
            // Jump is held for a single step. With the 19 steps after it, the in-air report comes
            // 20 steps, or 0.4 s at the stub's fixed tick, after the press.
            Input.buttons.Add("Jump");
            Step(agent, 1);
            Input.buttons.Clear();
            Step(agent, 19);
            Report("jump, in the air");
            Step(agent, 100);
            Report("jump, landed");
        }
        Input.axes["Horizontal"] = 1;
        Step(agent, 100);
        Input.axes.Clear();
        Report("walk off the ground's edge");
        // One more look from the start, where the rays see the ground and the wall.
        Step(agent, 1);
        // Nothing in BuildScene sets this texture, so it may be null, and only a texture that is
        // set gets written to the working directory.
        Texture2D screen = root.transform.Find("ScreenPlane").GetComponent<Renderer>().material.mainTexture;
        if (screen != null) File.WriteAllBytes("screen.png", screen.EncodeToPNG());
    }
}
