// Stand-in for the game engine's renderers, effects, colliders, UI and tilemaps: plain data that
// the scripts set and read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class TrailRenderer : Component
    {
        public Color startColor, endColor;
        public int positionCount;
        public void Clear() { positionCount = 0; }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class MeshRenderer : Component
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class ParticleSystem : Component
    {
        public int particleCount;
        bool emitting = true;

        public EmissionModule emission { get { return new EmissionModule(this); } }
        /// <summary>
        /// Only adds count to particleCount; no particles live or die here, so the count never
        /// falls. In Unity, particleCount drops as particles expire.
        /// </summary>
        public void Emit(int count) { particleCount += count; }

        public struct EmissionModule
        {
            ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
        }
    }

    public class Collider2D : Behaviour { }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public float fillAmount = 1;
        public Color color = Color.white;
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object { }

    public class Tilemap : Component
    {
        Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public int tileCount { get { return tiles.Count; } }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
                tiles.Remove(position);
            else
                tiles[position] = tile;
        }
        public bool HasTile(Vector3Int position) { return tiles.ContainsKey(position); }
        public TileBase GetTile(Vector3Int position) { return tiles.TryGetValue(position, out TileBase t) ? t : null; }
        public void ClearAllTiles() { tiles.Clear(); }
    }

    public class TilemapRenderer : Component
    {
        public int sortingOrder;
    }
}
