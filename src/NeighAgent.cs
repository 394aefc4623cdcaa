/*
 * Implements an ML-Agents agent that walks and jumps with a CharacterController toward a goal
 * shared through its parent AgentManager. Each observation step casts a 9 by 9 fan of rays into a
 * texture and passes that texture to the RenderRaySensorComponent, alongside eight vector values.
 * Actions move it horizontally and, when grounded, jump; gravity is integrated by hand in
 * _velocity. An episode ends with reward 1 within one unit of the goal, or with no reward once it
 * falls below local y 0.
 */
using System;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;


public class NeighAgent : Agent
{
    public float Speed = 10f;
    public float JumpHeight = 2f;
    public float Gravity = -10f;
    public float GroundDistance = 0.2f;
    public LayerMask Ground;

    private CharacterController m_controller;
    private Vector3 _velocity;
    private bool _isGrounded = true;
    private Transform m_groundChecker;
    private Transform startTransf;
    private Transform goalTransf;
    public int renderWidth = 9;
    public int renderHeight = 9;
    public float raycastMaxDist = 30f;
    public LayerMask raycastMask;
    public Texture2D m_Texture;
    public bool drawDebug = false;
    public bool debugTexture = false;
    private Renderer m_screenRenderer;
    private RenderRaySensorComponent m_renderRaySensor;

    public override void Initialize()
    {
        Debug.Log("Init");
        m_controller = GetComponent<CharacterController>();
        // Requires the agent's parent to carry an AgentManager and its grandparent to have a child
        // named ScreenPlane.
        AgentManager manager = transform.parent.gameObject.GetComponent<AgentManager>();
        m_screenRenderer = transform.parent.parent.Find("ScreenPlane").GetComponent<Renderer>();

        startTransf = manager.getStartTransf();
        goalTransf = manager.getGoalTransf();

        m_groundChecker = transform.Find("GroundChecker");
        // The texture is created once here and rewritten in place by CollectRaycasts on every
        // observation.
        m_Texture = new Texture2D(renderWidth, renderHeight);
        if (debugTexture)
        {
            m_screenRenderer.material.mainTexture = m_Texture;
        }
        m_renderRaySensor = GetComponent<RenderRaySensorComponent>();
    }

    /// <summary>
    /// Fills m_Texture with a depth image: one ray per pixel, where nearer hits are darker and
    /// misses are white.
    /// </summary>
    private void CollectRaycasts()
    {
        Vector3 origin = transform.position + Vector3.up;
        for (float i = -4f; i < 5f; i += 1f)
        {
            for (float j = -4f; j < 5; j += 1f)
            {
                // i and j run from -4 to 4, so local directions span -2 to 2 sideways and
                // vertically at a fixed forward component of 1.5, giving 81 rays.
                Vector3 dir = transform.TransformDirection(new Vector3(i/2f, j/2f, 1.5f));
                RaycastHit hit;
                Color color;
                if (Physics.Raycast(origin, dir, out hit, raycastMaxDist, raycastMask))
                {
                    // Brightness scales with distance, so a hit at 15 of 30 units gives Color.white
                    // * 0.5, a mid grey.
                    color = Color.white * (hit.distance / raycastMaxDist);
                }
                else
                {
                    color = Color.white;
                }

                if (drawDebug) Debug.DrawRay(origin, 5*dir, Color.black, 30.0f);
                // The index is mirrored, so i = -4 writes column 8 and i = 4 writes column 0; the
                // loop always covers a 9 by 9 block.
                m_Texture.SetPixel(4-(int)i, 4-(int)j, color);
            }
        }
        // Apply uploads the SetPixel changes so the sensor and the debug screen see the new
        // values.
        m_Texture.Apply();
    }

    

    public override void OnEpisodeBegin()
    {
        m_controller.SimpleMove(Vector3.zero);
        transform.localPosition = startTransf.localPosition;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        CollectRaycasts();
        // The sensor is handed this agent's texture object itself, so the raycast image filled
        // just above is what it writes out.
        m_renderRaySensor.M_Texture = m_Texture;
        
        // Eight values in all: goal position, own position (three each) and horizontal velocity
        // (two), each divided by 10.
        sensor.AddObservation(goalTransf.localPosition / 10f);
        sensor.AddObservation(transform.localPosition / 10f);

        sensor.AddObservation(m_controller.velocity.x / 10f);
        sensor.AddObservation(m_controller.velocity.z / 10f);


    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {

        // Ground check runs before movement so a landed agent has its falling speed cleared to
        // zero and can jump this step.
        _isGrounded = Physics.CheckSphere(m_groundChecker.position, GroundDistance, Ground, QueryTriggerInteraction.Ignore);
        if (_isGrounded && _velocity.y < 0)
        {
            _velocity.y = 0f;
        }

        Vector3 controlSignal = Vector3.zero;
        controlSignal.x = actionBuffers.ContinuousActions[0];
        controlSignal.z = actionBuffers.ContinuousActions[1];

        // The third action is read as a button: 0.5 or more means jump, matching the 1 or 0 from
        // Heuristic.
        bool jumpActivation = actionBuffers.ContinuousActions[2] >= 0.5f;
        m_controller.Move(controlSignal * Time.deltaTime * Speed);

        if (controlSignal != Vector3.zero)
        {
            // Turns the agent to face its movement direction; skipped on zero input because a zero
            // forward vector has no direction.
            transform.forward = controlSignal;
        }

        if (jumpActivation && _isGrounded)
        {
            // Takeoff speed for reaching JumpHeight under Gravity: with 2 and -10 this is
            // sqrt(40), about 6.32 units per second.
            _velocity.y += Mathf.Sqrt(JumpHeight * -2f * Gravity);
        }
        _velocity.y += Gravity * Time.deltaTime;
        m_controller.Move(_velocity * Time.deltaTime);

        // Distance is measured in local coordinates, so goal and agent are compared as if under
        // the same parent frame.
        if (Vector3.Distance(transform.localPosition, goalTransf.localPosition) < 1f)
        {
            SetReward(1f);
            EndEpisode();
        }
        else if (transform.localPosition.y < 0f) EndEpisode();
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        print("New Action");
        ActionSegment<float> continuousActions = actionsOut.ContinuousActions;
        continuousActions[0] = Input.GetAxis("Horizontal");
        continuousActions[1] = Input.GetAxis("Vertical");
        continuousActions[2] = Input.GetButton("Jump") ? 1 : 0;
    }

}
