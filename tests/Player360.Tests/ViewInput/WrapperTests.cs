/*
 * Tests world-space UI helpers and video-texture appliers by building GameObjects and components
 * by hand. Each test calls TestEngine.Start, sets private serialized fields through
 * TestEngine.Set, then moves time with Host.Frame or TestEngine.RunUntil before asserting. Ray
 * reactions are wired to wrappers through their event listeners, so calling Confirm, RayIn or
 * RayOut on a reaction stands in for a pointer ray. The two video tests share PlaySample and wait
 * for the texture to appear instead of counting frames.
 */
using System;
using System.IO;
using GalvaRio.CustomInput;
using GalvaRio.CustomInput.Wrapper;
using GalvaRio.UI;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Player360Tests
{
    // World-space uGUI driven from ray reactions, and the video texture on a RawImage or meshes, wired as their prefabs wire them.
    public class WrapperTests
    {
        /// <summary>
        /// Puts a BoxCollider on the owner before adding the RayInputReaction, then returns the
        /// reaction so tests can add listeners to its events and fire them directly.
        /// </summary>
        private static RayInputReaction Reaction(GameObject owner)
        {
            owner.AddComponent<BoxCollider>();
            return owner.AddComponent<RayInputReaction>();
        }

        // J19: a confirm opens and closes the list; a list closed by the dropdown itself (item picked) is tracked, so the next confirm opens it again.
        [Fact]
        public void RayConfirmTogglesDropdownList()
        {
            TestEngine.Start();
            GameObject owner = new GameObject("Quality", typeof(RectTransform));
            ModifiedDropdownUI dropdown = owner.AddComponent<ModifiedDropdownUI>();
            DropdownWrapper wrapper = owner.AddComponent<DropdownWrapper>();
            RayInputReaction reaction = Reaction(owner);
            reaction.onConfirmEvent.AddListener(wrapper.Click);
            // One frame before the first Confirm lets the new components finish start-up, so the
            // confirm does not race their initialisation.
            Host.Frame(1f / 30f);

            reaction.Confirm();
            Host.Frame(1f / 30f);
            Assert.True(wrapper.dropdownShowing);
            // The open list shows up as the owner's only child, so childCount 1 means open and 0
            // means closed.
            Assert.Equal(1, owner.transform.childCount);

            // Closes the list through the dropdown itself, not the wrapper, to check that the
            // wrapper's dropdownShowing flag follows a close it did not start.
            dropdown.Hide();
            Host.Frame(1f / 30f);
            Assert.False(wrapper.dropdownShowing);
            Assert.Equal(0, owner.transform.childCount);

            // Had the wrapper missed the close above, this confirm would toggle it shut instead of
            // reopening it, and the childCount check would fail.
            reaction.Confirm();
            Host.Frame(1f / 30f);
            Assert.Equal(1, owner.transform.childCount);
            reaction.Confirm();
            Host.Frame(1f / 30f);
            Assert.Equal(0, owner.transform.childCount);
        }

        // J19: while the ray is on the scroll-down area the list scrolls down each fixed update; ray out stops it.
        [Fact]
        public void RayInAutoScrollsUntilRayOut()
        {
            TestEngine.Start();
            GameObject view = new GameObject("Scroll View", typeof(RectTransform));
            ScrollRectWrapper wrapper = view.AddComponent<ScrollRectWrapper>();
            ScrollRect scrollRect = view.GetComponent<ScrollRect>();
            RectTransform content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
            content.SetParent(view.transform, false);
            content.pivot = new Vector2(0.5f, 1f);
            content.sizeDelta = new Vector2(100f, 400f);
            content.anchoredPosition = new Vector2(0f, 50f);
            // ScrollRect keeps these as private serialized fields, so they are set by name; with
            // horizontal off, the ray can only move the vertical position.
            TestEngine.Set(scrollRect, "m_Content", content);
            TestEngine.Set(scrollRect, "m_Horizontal", false);
            // The ray area is a separate object, and only its events reach the wrapper on the
            // view, which is how the prefab wires it.
            RayInputReaction reaction = Reaction(new GameObject("Down Area"));
            reaction.onRayInEvent.AddListener(wrapper.AutoScrollDown);
            reaction.onRayOutEvent.AddListener(wrapper.StopScroll);
            Host.Frame(1f / 30f);
            Assert.Equal(1f, scrollRect.verticalNormalizedPosition, 3);

            reaction.RayIn();
            // Fifteen frames of 1/30 s give half a second of scrolling, enough to leave the top
            // (1) but not to reach 0.05.
            for (int i = 0; i < 15; i++)
            {
                Host.Frame(1f / 30f);
            }
            float scrolled = scrollRect.verticalNormalizedPosition;
            Assert.InRange(scrolled, 0.05f, 0.99f);

            reaction.RayOut();
            // One frame after RayOut lets the stop take hold before sampling, then a 0.5 s frame
            // must leave the position unchanged.
            Host.Frame(1f / 30f);
            float stopped = scrollRect.verticalNormalizedPosition;
            Host.Frame(0.5f);
            Assert.Equal(stopped, scrollRect.verticalNormalizedPosition);
        }

        /// <summary>
        /// Builds the clip path from AppContext.BaseDirectory so it resolves beside the test
        /// binaries, and starts playback before any texture consumer checks the player.
        /// </summary>
        private static VideoPlayer PlaySample(VideoPlayer player)
        {
            player.url = Path.Combine(AppContext.BaseDirectory, "data", "media", "video-103.mp4");
            player.Play();
            return player;
        }

        // The video player's picture shows on the menu's RawImage once the clip is prepared and playing.
        [Fact]
        public void MovieTextureShowsOnRawImage()
        {
            TestEngine.Start();
            VideoPlayer player = PlaySample(new GameObject("Player").AddComponent<VideoPlayer>());
            RawImage rawImage = new GameObject("Movie", typeof(RectTransform)).AddComponent<RawImage>();
            UIMovieTextureApply apply = new GameObject("Apply").AddComponent<UIMovieTextureApply>();
            // Both references are private serialized fields on the applier, filled here as the
            // prefab would fill them.
            TestEngine.Set(apply, "player", player);
            TestEngine.Set(apply, "rawImage", rawImage);

            // The RawImage texture stays null until the applier copies a produced frame, so this
            // waits for that copy instead of a fixed frame count.
            Assert.True(TestEngine.RunUntil(() => rawImage.texture != null));
            Assert.True(player.isPlaying);
            Assert.Same(player.texture, rawImage.texture);
            Assert.Equal((640, 320), (rawImage.texture.width, rawImage.texture.height));
        }

        // The video player's picture goes onto each target renderer's own material.
        [Fact]
        public void VideoTextureAppliedToMeshes()
        {
            TestEngine.Start();
            MeshRenderer[] spheres = new MeshRenderer[2];
            for (int i = 0; i < spheres.Length; i++)
            {
                spheres[i] = new GameObject("Sphere" + i).AddComponent<MeshRenderer>();
                // Only sharedMaterial is set; the checks below read .material, which in Unity is
                // each renderer's own instance, so the two spheres can be checked apart.
                spheres[i].sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            }
            GameObject owner = new GameObject("Video");
            TestEngine.Set(owner.AddComponent<TextureApplyer>(), "targetMeshRenderer", spheres);
            // The VideoPlayer is fetched, not added, so this relies on the TextureApplyer having
            // brought one onto the owner; otherwise GetComponent would give null.
            VideoPlayer player = PlaySample(owner.GetComponent<VideoPlayer>());

            // Waits on the last renderer in the array, then checks that both hold the player's
            // texture.
            Assert.True(TestEngine.RunUntil(() => spheres[1].material.mainTexture != null));
            Assert.True(player.isPlaying);
            Assert.Same(player.texture, spheres[0].material.mainTexture);
            Assert.Same(player.texture, spheres[1].material.mainTexture);
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new rect's local values, so positions
        /// set later are relative to the parent.
        /// </summary>
        private static RectTransform Child(string name, Transform parent)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            return rect;
        }

        // A cylinder layout set 2 in front of its canvas' origin: its items, 2 apart on the flat row, sit on the circle of its radius around the view centre.
        [Fact]
        public void CylinderLayoutAwayFromCanvasOriginCurvesItemsOnItsRadius()
        {
            TestEngine.Start();
            RectTransform content = Child("Content", new GameObject("Canvas", typeof(RectTransform)).transform);
            content.localPosition = new Vector3(0f, 0f, 2f);
            content.gameObject.AddComponent<CurvedLayout>();
            CurvedLayout layout = content.GetComponent<CurvedLayout>();
            TestEngine.Set(layout, "enableCurve", true);
            TestEngine.Set(layout, "m_layoutMode", UILayoutMode.Horizontal);
            TestEngine.Set(layout, "itemXDistance", 2);
            // With itemXDistance 2 the two items sit 2 apart on the flat row, at x -1 and +1
            // around the centre.
            RectTransform left = Child("Left", content), right = Child("Right", content);
            Host.Frame(1f / 30f);

            // Content sits at z 2, and the view centre is taken at z -2, so the radius is 4; each
            // curved item must sit 4 from that centre, and left must mirror right in x.
            Vector3 viewCenter = new Vector3(0f, 0f, -2f);
            Assert.Equal(4f, Vector3.Distance(left.position, viewCenter), 2);
            Assert.Equal(4f, Vector3.Distance(right.position, viewCenter), 2);
            Assert.Equal(-right.position.x, left.position.x, 2);
        }

        // A menu box's pages cleared and new ones added in the same frame (its content reloaded): the first new page shows.
        [Fact]
        public void PagesClearedAndAddedInOneFrameShowTheFirstNewPage()
        {
            TestEngine.Start();
            RectTransform pages = (RectTransform)new GameObject("Pages", typeof(RectTransform)).transform;
            RectTransform source = Child("Right", pages);
            source.localPosition = new Vector3(300f, 0f, 0f);
            UIPagingManager paging = pages.gameObject.AddComponent<UIPagingManager>();
            TestEngine.Set(paging, "parent", pages);
            TestEngine.Set(paging, "sourceLeft", Child("Left", pages));
            TestEngine.Set(paging, "sourceRight", source);
            // Fills the item's rectTransform and canvasGroup fields directly so each page arrives
            // already wired, as a prefab instance would.
            UIPageItem Page()
            {
                GameObject page = new GameObject("Page", typeof(RectTransform));
                UIPageItem item = page.AddComponent<UIPageItem>();
                TestEngine.Set(item, "rectTransform", page.transform);
                TestEngine.Set(item, "canvasGroup", page.AddComponent<CanvasGroup>());
                return item;
            }
            // Two pages plus a frame give the box settled pages before the clear, like a menu that
            // is already showing.
            paging.AddPage(Page());
            paging.AddPage(Page());
            Host.Frame(1f / 30f);

            // No frame runs between clearing and adding, which is the reload case under test.
            paging.ClearPages();
            UIPageItem first = Page();
            paging.AddPage(first);
            paging.AddPage(Page());
            // Alpha 1 on the first new page's CanvasGroup marks it as the one fully shown; the
            // second argument caps the wait.
            Assert.True(TestEngine.RunUntil(() => first.GetComponent<CanvasGroup>().alpha == 1f, 2f));
            Assert.True(first.gameObject.activeInHierarchy);
        }

        // The rolling text area hidden (an error) and shown again with a new text list: the new list rolls.
        [Fact]
        public void RollingTextHiddenAndShownRollsTheNewList()
        {
            TestEngine.Start();
            GameObject area = new GameObject("RollingTextArea", typeof(RectTransform));
            Text text = Child("RollingText", area.transform).gameObject.AddComponent<Text>();
            text.gameObject.AddComponent<CanvasGroup>();
            // The area is inactive while the script is added, so Unity delays its Awake until
            // activation, and by then textComponent is already set.
            area.SetActive(false);
            RollingTextScript rolling = area.AddComponent<RollingTextScript>();
            TestEngine.Set(rolling, "textComponent", text);
            area.SetActive(true);
            rolling.SetTextList(new[] { new RollingTextGroupModel(1, "Preparing") });
            Assert.True(TestEngine.RunUntil(() => text.text == "Preparing", 2f));

            // Running a frame while inactive lets the hide take full effect before the area
            // returns with a different list.
            area.SetActive(false);
            Host.Frame(1f / 30f);
            area.SetActive(true);
            rolling.SetTextList(new[] { new RollingTextGroupModel(1, "Downloading") });
            Assert.True(TestEngine.RunUntil(() => text.text == "Downloading", 2f));
        }
    }
}
