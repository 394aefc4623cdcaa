// Stand-in for the Unity engine: objects, transforms, box physics, textures and input, without a renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageWriteSharp;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    /// <summary>
    /// A zero vector gives NaN here, whereas Unity returns the zero vector.
    /// </summary>
    public Vector3 normalized => this / magnitude;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    /// <summary>
    /// The comparison is exact here, whereas Unity's == treats vectors within about 1e-5 of each
    /// other as equal.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object other) => other is Vector3 v && v == this;
    public override int GetHashCode() => (x, y, z).GetHashCode();
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color black => new Color(0, 0, 0, 1);
    public static Color white => new Color(1, 1, 1, 1);
    public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
}

public static class Mathf
{
    public static float Sqrt(float f) => (float)Math.Sqrt(f);
}

public static class Time
{
    /// <summary>
    /// Fixed at 0.02 s here, whereas Unity's value changes every frame.
    /// </summary>
    public static float deltaTime => 0.02f;
}

public static class Input
{
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    public static readonly HashSet<string> buttons = new HashSet<string>();
    public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
}

public class GameObject
{
    internal static readonly List<Component> woken = new List<Component>();
    readonly List<Component> components = new List<Component>();
    bool isAwake;
    public string name;
    public int layer;
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    /// <summary>
    /// The transform is not in the component list, so GetComponent&lt;Transform&gt;() gives null
    /// here, unlike Unity.
    /// </summary>
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    /// <summary>
    /// Components wake only here, and false is ignored. New objects start asleep, whereas Unity
    /// objects are active at creation and wake components as they are added.
    /// </summary>
    public void SetActive(bool value)
    {
        if (!value) return;
        List<Component> waking = new List<Component>();
        Collect(waking);
        woken.AddRange(waking);
        foreach (string message in new[] { "Awake", "OnEnable" })
            foreach (Component component in waking)
                component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
    }

    void Collect(List<Component> waking)
    {
        if (isAwake) return;
        isAwake = true;
        waking.AddRange(components);
        foreach (Transform child in transform.children) child.gameObject.Collect(waking);
    }

    internal GameObject Clone(Transform parent)
    {
        GameObject clone = new GameObject(name) { layer = layer };
        clone.transform.localPosition = transform.localPosition;
        clone.transform.forward = transform.forward;
        clone.transform.parent = parent;
        foreach (Component component in components) clone.components.Add(component.CloneFor(clone));
        foreach (Transform child in transform.children) child.gameObject.Clone(clone.transform);
        return clone;
    }
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    /// <summary>
    /// MemberwiseClone is shallow, so fields pointing at the original's objects still point there.
    /// Unity's Instantiate remaps references inside the copied hierarchy to the copies.
    /// </summary>
    internal Component CloneFor(GameObject owner)
    {
        Component clone = (Component)MemberwiseClone();
        clone.gameObject = owner;
        return clone;
    }
}

public class MonoBehaviour : Component
{
    public static void print(object message) => Debug.Log(message);

    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        GameObject clone = original.Clone(parent);
        clone.SetActive(true);
        return clone;
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform m_Parent;
    Vector3 m_Forward = new Vector3(0, 0, 1);
    public Vector3 localPosition;
    /// <summary>
    /// Sums local positions up the parent chain, ignoring parent rotation and scale, both of which
    /// Unity applies.
    /// </summary>
    public Vector3 position => m_Parent == null ? localPosition : m_Parent.position + localPosition;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public Transform Find(string n) => children.FirstOrDefault(child => child.gameObject.name == n);

    public Transform parent
    {
        get => m_Parent;
        set { m_Parent?.children.Remove(this); m_Parent = value; value?.children.Add(this); }
    }

    public Vector3 forward
    {
        get => m_Forward;
        set => m_Forward = value.normalized;
    }

    public Vector3 TransformDirection(Vector3 direction)
    {
        Vector3 f = m_Forward;
        Vector3 right = new Vector3(f.z, 0, -f.x).normalized;
        Vector3 up = new Vector3(f.y * right.z, f.z * right.x - f.x * right.z, -f.y * right.x);
        return right * direction.x + up * direction.y + f * direction.z;
    }
}

public class BoxCollider : Component
{
    public Vector3 size = new Vector3(1, 1, 1);
}

// Bodies are two units tall: they stand on a box with their position one unit above its top.
public class CharacterController : Component
{
    public Vector3 velocity { get; private set; }

    /// <summary>
    /// Motion passes through colliders, and the body is only lifted onto a box its feet are inside.
    /// Unity's controller sweeps its capsule and stops at colliders.
    /// </summary>
    public void Move(Vector3 motion)
    {
        Vector3 before = transform.position;
        transform.localPosition += motion;
        Physics.StandOnBoxes(transform);
        velocity = (transform.position - before) / Time.deltaTime;
    }

    /// <summary>
    /// No gravity is added and the y speed is kept, whereas Unity's SimpleMove ignores y speed and
    /// applies gravity.
    /// </summary>
    public void SimpleMove(Vector3 speed) => Move(speed * Time.deltaTime);
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public Vector3 angularVelocity;
    internal Vector3 force;
    public void AddForce(Vector3 f) => force += f;
}

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public enum QueryTriggerInteraction { Ignore }

public struct RaycastHit
{
    public float distance;
}

public static class Physics
{
    static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

    static IEnumerable<(Vector3 min, Vector3 max)> Boxes(int layerMask) =>
        GameObject.woken.OfType<BoxCollider>().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0)
            .Select(box => (box.transform.position - box.size / 2, box.transform.position + box.size / 2));

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        Vector3 d = direction.normalized;
        hitInfo = new RaycastHit { distance = float.PositiveInfinity };
        foreach ((Vector3 min, Vector3 max) in Boxes(layerMask))
        {
            float near = 0, far = maxDistance;
            for (int axis = 0; axis < 3 && near <= far; axis++)
            {
                // A ray starting inside a box hits it at distance 0 here, whereas Unity's raycasts
                // miss colliders that contain their origin.
                float t1 = (min[axis] - origin[axis]) / d[axis], t2 = (max[axis] - origin[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near <= far && near < hitInfo.distance) hitInfo.distance = near;
        }
        return hitInfo.distance <= maxDistance;
    }

    public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Boxes(layerMask).Any(box =>
        {
            float distance = 0;
            for (int axis = 0; axis < 3; axis++)
                distance += (float)Math.Pow(Math.Max(0, Math.Max(box.min[axis] - position[axis], position[axis] - box.max[axis])), 2);
            return distance <= radius * radius;
        });

    internal static bool StandOnBoxes(Transform body)
    {
        Vector3 feet = body.position - Vector3.up;
        foreach ((Vector3 min, Vector3 max) in Boxes(~0))
            if (Enumerable.Range(0, 3).All(axis => feet[axis] > min[axis] && feet[axis] < max[axis]))
            {
                body.localPosition += new Vector3(0, max.y - feet.y, 0);
                return true;
            }
        return false;
    }

    public static void Simulate(float step)
    {
        foreach (Rigidbody body in GameObject.woken.OfType<Rigidbody>())
        {
            body.velocity += (body.force + gravity) * step;
            body.force = Vector3.zero;
            body.transform.localPosition += body.velocity * step;
            if (StandOnBoxes(body.transform) && body.velocity.y < 0) body.velocity.y = 0;
        }
    }
}

public enum TextureFormat { RGB24 }

public class Texture2D
{
    readonly Color[] pixels;
    public int width { get; }
    public int height { get; }

    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        pixels = new Color[width * height];
    }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

    public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
    public Color GetPixel(int x, int y) => pixels[y * width + x];
    public void Apply() { }

    // Rows go top first, as a picture is read; texture row 0 is the bottom one.
    internal IEnumerable<Color> PixelsTopRowFirst()
    {
        for (int y = height - 1; y >= 0; y--)
            for (int x = 0; x < width; x++) yield return GetPixel(x, y);
    }

    public byte[] EncodeToPNG()
    {
        byte[] rgb = new byte[width * height * 3];
        int i = 0;
        foreach (Color c in PixelsTopRowFirst())
            foreach (float channel in new[] { c.r, c.g, c.b }) rgb[i++] = (byte)(Math.Clamp(channel, 0, 1) * 255);
        using MemoryStream png = new MemoryStream();
        new ImageWriter().WritePng(rgb, width, height, ColorComponents.RedGreenBlue, png);
        return png.ToArray();
    }
}

public class Material
{
    public Texture2D mainTexture;
}

public class Renderer : Component
{
    public Material material = new Material();
}

public class SerializeField : Attribute { }

public class TooltipAttribute : Attribute
{
    public TooltipAttribute(string tooltip) { }
}

public class RangeAttribute : Attribute
{
    public RangeAttribute(float min, float max) { }
}
