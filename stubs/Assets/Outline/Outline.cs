// Stand-in for the EPO Outline package: the outline a component draws around its object's renderers
// (Outlinable, switched by its enabled flag) and the camera component that draws them (Outliner,
// with its rendering strategy). Nothing is drawn; they hold their values.
using System.Collections.Generic;
using UnityEngine;

namespace EPOOutline
{
    public enum OutlineRenderingStrategy
    {
        Default,
        PerObject
    }

    public enum RenderersAddingMode
    {
        MeshRenderer
    }

    public class Outlinable : MonoBehaviour
    {
        readonly List<Renderer> renderers = new List<Renderer>();

        /// <summary>
        /// Adds the renderers of the kind under the object to the outlined ones.
        /// </summary>
        public void AddAllChildRenderersToRenderingList(RenderersAddingMode mode, bool includeInactive)
        {
            foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(includeInactive))
            {
                if (!renderers.Contains(renderer))
                {
                    renderers.Add(renderer);
                }
            }
        }
    }

    public class Outliner : MonoBehaviour
    {
        public OutlineRenderingStrategy RenderingStrategy;
    }
}
