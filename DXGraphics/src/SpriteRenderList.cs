using System.Collections.Generic;

namespace DXGraphics
{
    /// <summary>
    /// Sprites queued for the next frame by layer. A render callback calls drawLayers, which draws
    /// them lowest layer first, each layer in the order its sprites were added, and empties the list.
    /// </summary>
    public class SpriteRenderList
    {
        private SortedDictionary<int, List<SpriteWrapper>> layers = new SortedDictionary<int, List<SpriteWrapper>>();

        public void addToLayer(SpriteWrapper sprite, int layer)
        {
            List<SpriteWrapper> list;
            if (!layers.TryGetValue(layer, out list))
            {
                list = new List<SpriteWrapper>();
                layers.Add(layer, list);
            }
            list.Add(sprite);
        }

        /// <summary>
        /// Orders sprites by Y position, smaller Y first, so lower sprites draw over higher ones.
        /// </summary>
        public int ySortComparerFunc2(SpriteWrapper a, SpriteWrapper b)
        {
            return a.PosY.CompareTo(b.PosY);
        }

        public void drawLayers()
        {
            foreach (List<SpriteWrapper> list in layers.Values)
            {
                foreach (SpriteWrapper sprite in list)
                {
                    sprite.Draw();
                }
            }
            layers.Clear();
        }
    }
}
