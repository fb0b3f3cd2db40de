// Stand-in for the Unity engine's rendering values (shaders, materials, renderers, meshes, lights,
// cameras), written for this project so its scripts can run without Unity. Nothing is drawn: these
// types keep the values the scripts set and read. Only the members the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        EmissiveIsBlack = 4,
        AnyEmissive = RealtimeEmissive | BakedEmissive,
    }

    /// <summary>
    /// A shader is a name and the set of material properties it declares. Find knows the shaders the
    /// scripts ask for plus "Standard" and "Universal Render Pipeline/Lit".
    /// </summary>
    public class Shader : Object
    {
        // Name -> declared properties.
        private static readonly Dictionary<string, string[]> Known = new Dictionary<string, string[]>
        {
            ["Standard"] = new[] { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_EmissionColor", "_EmissionMap" },
            ["Universal Render Pipeline/Lit"] = new[] { "_BaseColor", "_BaseMap", "_Cutoff", "_Smoothness", "_Metallic", "_BumpMap", "_EmissionColor", "_EmissionMap", "_Color", "_MainTex" },
            ["Universal Render Pipeline/Unlit"] = new[] { "_BaseColor", "_BaseMap", "_Cutoff", "_Color", "_MainTex" },
            ["Universal Render Pipeline/Particles/Unlit"] = new[] { "_BaseColor", "_BaseMap", "_Cutoff", "_EmissionColor", "_EmissionMap" },
            ["Sprites/Default"] = new[] { "_Color", "_MainTex", "_RendererColor" },
        };

        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();

        private readonly HashSet<int> declared = new HashSet<int>();

        private Shader(string name, string[] properties)
        {
            this.name = name;
            foreach (string p in properties) declared.Add(PropertyToID(p));
        }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (Found.TryGetValue(name, out Shader s) && s != null) return s;
            if (!Known.TryGetValue(name, out string[] props)) return null;
            s = new Shader(name, props);
            Found[name] = s;
            return s;
        }

        /// <summary>A stable id per property name for the whole run (scripts keep ids in static fields).</summary>
        public static int PropertyToID(string name)
        {
            name = name ?? "";
            if (!PropertyIds.TryGetValue(name, out int id))
            {
                id = PropertyIds.Count + 1;
                PropertyIds[name] = id;
            }
            return id;
        }

        internal bool Declares(int id) => declared.Contains(id);

        internal static void ResetState()
        {
            Found.Clear();
        }
    }

    /// <summary>
    /// Keeps colours and keywords. HasProperty answers from the shader's declared properties;
    /// a new material's colours start white (black for emission), as the shaders' defaults.
    /// </summary>
    public class Material : Object
    {
        private Shader shaderValue;
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public MaterialGlobalIlluminationFlags globalIlluminationFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader), "Material needs a shader");
            shaderValue = shader;
            SetDefaults();
        }

        public Material(Material source)
        {
            if ((object)source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shaderValue = source.shaderValue;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        private void SetDefaults()
        {
            if (HasProperty("_Color")) SetColor("_Color", Color.white);
            if (HasProperty("_BaseColor")) SetColor("_BaseColor", Color.white);
            if (HasProperty("_EmissionColor")) SetColor("_EmissionColor", new Color(0f, 0f, 0f, 1f));
        }

        public bool HasProperty(string name) => shaderValue.Declares(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => shaderValue.Declares(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) { colors[nameID] = value; }
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : new Color(0f, 0f, 0f, 0f);

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    /// <summary>An empty placeholder mesh: only its name and local bounds.</summary>
    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Texture2D : Object { }

    /// <summary>
    /// Keeps its material slots. sharedMaterials hands out copies of the slot array; material and
    /// materials replace shared materials with per-renderer instances once, as Unity does.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] slots = new Material[0];
        private readonly HashSet<Material> instances = new HashSet<Material>();

        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial
        {
            get => slots.Length > 0 ? slots[0] : null;
            set
            {
                if (slots.Length == 0) slots = new Material[1];
                slots[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])slots.Clone();
            set => slots = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get => slots.Length > 0 ? Instance(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++) Instance(i);
                return (Material[])slots.Clone();
            }
        }

        private Material Instance(int i)
        {
            Material m = slots[i];
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            slots[i] = copy;
            return copy;
        }

        /// <summary>
        /// World axis-aligned box: the mesh's bounds (or a unit cube when there is no mesh or its
        /// bounds are empty) through the transform.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = new Bounds(Vector3.zero, Vector3.one);
                Mesh mesh = LocalMesh();
                if (mesh != null && mesh.bounds.size != Vector3.zero) local = mesh.bounds;
                return Bounds.AroundBox(transform.localToWorldMatrix, local.center, local.extents);
            }
        }

        internal virtual Mesh LocalMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        internal override Mesh LocalMesh() => sharedMesh;

        /// <summary>Copies the current pose into the mesh: here, the shared mesh's bounds.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if ((object)mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (sharedMesh != null) mesh.bounds = sharedMesh.bounds;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
    }

    /// <summary>
    /// Camera values and the screen-to-world ray. Camera.main is the first enabled camera on an
    /// active object tagged "MainCamera", in creation order.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;

        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// The ray from the near plane through a pixel (origin bottom-left; z is ignored), by the
        /// vertical field of view (nothing makes a camera orthographic).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / Screen.width - 1f;
            float ny = 2f * pos.y / Screen.height - 1f;
            Quaternion rot = transform.rotation;
            Vector3 camPos = transform.position;
            float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
            return new Ray(camPos + rot * (dir * nearClipPlane), (rot * dir).normalized);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>The URP settings kept on a camera's object.</summary>
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera object's UniversalAdditionalCameraData, added the first time it is asked for.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
