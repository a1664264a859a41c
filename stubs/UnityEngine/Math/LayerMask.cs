// Stand-in for UnityEngine.LayerMask: a 32-bit layer mask over Unity's fixed built-in layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the other indices have no name.
        private static readonly string[] LayerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
        };

        private int _mask;

        public int value
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask._mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask._mask = intVal;
            return mask;
        }

        /// <summary>Layer index of a built-in layer name, or -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }

            for (int i = 0; i < LayerNames.Length; i++)
            {
                if (LayerNames[i] == layerName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>Name of a built-in layer, or "" for an unnamed or out-of-range index.</summary>
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < LayerNames.Length ? LayerNames[layer] : "";
        }

        /// <summary>Mask with a bit set for each named layer; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                return 0;
            }

            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }
    }
}
