// Stand-in for the Unity engine: UnityEngine.UI.DefaultControls, which builds stock controls.
// CreateScrollbar builds the usual tree: a background Image with the Scrollbar, a "Sliding Area"
// and in it a "Handle" Image that is the bar's handle and target graphic.
namespace UnityEngine.UI
{
    public static class DefaultControls
    {
        public struct Resources
        {
            public Sprite standard;
            public Sprite background;
        }

        public static GameObject CreateScrollbar(Resources resources)
        {
            GameObject root = new GameObject("Scrollbar", typeof(RectTransform));
            ((RectTransform)root.transform).sizeDelta = new Vector2(160f, 20f);
            Image back = root.AddComponent<Image>();
            back.sprite = resources.background;
            back.type = Image.Type.Sliced;

            GameObject area = new GameObject("Sliding Area", typeof(RectTransform));
            area.transform.SetParent(root.transform, false);

            GameObject handle = new GameObject("Handle", typeof(RectTransform));
            handle.transform.SetParent(area.transform, false);
            Image handleImage = handle.AddComponent<Image>();
            handleImage.sprite = resources.standard;
            handleImage.type = Image.Type.Sliced;

            Scrollbar bar = root.AddComponent<Scrollbar>();
            bar.handleRect = (RectTransform)handle.transform;
            bar.targetGraphic = handleImage;
            return root;
        }
    }
}
