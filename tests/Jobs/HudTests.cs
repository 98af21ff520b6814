using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class HudTests : SceneTest
    {
        static Sprite NewSprite()
        {
            return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        }

        [Fact]
        public void PauseButtonShowsMenuAndStopsTimeThenSameButtonResumes()
        {
            Time.fixedDeltaTime = 0.01f;
            Assert.Null(HUDManager.hud);
            var hud = new GameObject("HUD").AddComponent<HUDManager>();
            hud.pauseButtonName = "Pause";
            var ui = Child(hud.gameObject, "HUDUI").AddComponent<HUDUI>();
            var menu = Child(hud.gameObject, "PauseMenu");
            menu.AddComponent<PauseMenuFunctionality>();
            menu.SetActive(false);
            Step();
            Assert.Same(hud, HUDManager.hud);

            EngineLoop.PressButton("Pause");
            Step();
            Assert.True(menu.activeSelf);
            Assert.True(Helper.isGamePaused);
            Assert.Equal(0f, Time.fixedDeltaTime);
            float t = Time.time;
            Step(3);
            Assert.Equal(t, Time.time);
            Assert.True(menu.activeSelf);

            EngineLoop.PressButton("Pause");
            Step();
            Assert.False(menu.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0.01f, Time.fixedDeltaTime);
            Step();
            Assert.True(Time.time > t);

            hud.SetHUDActive(false);
            Assert.False(ui.gameObject.activeSelf);
        }

        [Fact]
        public void CollectionMaskBitsShowParts()
        {
            var hud = new GameObject("HUD").AddComponent<HUDManager>();
            var col = Child(hud.gameObject, "Collection").AddComponent<CollectionImage>();
            col.partList = new[] { Child(col.gameObject, "P0"), Child(col.gameObject, "P1"), Child(col.gameObject, "P2") };
            hud.collection.collectionMask = 5;
            Assert.Equal(new[] { true, false, true }, System.Array.ConvertAll(col.partList, p => p.activeSelf));
        }

        [Fact]
        public void ProgressShowsThatManySegmentsClamped()
        {
            EngineLoop.SetEditor(true);
            var go = new GameObject("Bar");
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(20, 10);
            var bar = go.AddComponent<IntProgressBar>();
            bar.maxProgress = 4;
            Step();
            var images = go.GetComponentsInChildren<Image>();
            Assert.Equal(4, images.Length);
            Assert.Equal(new[] { 0f, 30f, 60f, 90f }, System.Array.ConvertAll(images, i => i.transform.position.x));

            bar.progress = 3;
            Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(images, i => i.enabled));
            bar.progress = 7;
            Assert.Equal(4, bar.progress);
            Assert.All(images, i => Assert.True(i.enabled));
            bar.progress = -2;
            Assert.Equal(0, bar.progress);
            Assert.All(images, i => Assert.False(i.enabled));

            bar.maxProgress = 2;
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 10);
            Step();
            Assert.Equal(2, go.GetComponentsInChildren<Image>().Length);
        }

        [Fact]
        public void ControllerArtSwapsWithJoystick()
        {
            var input = new GameObject("Key").AddComponent<InputImage>();
            Sprite start = NewSprite();
            input.keyboardImage = NewSprite();
            input.xbox360ControllerImage = NewSprite();
            var img = input.GetComponent<Image>();
            img.sprite = start;
            Step();
            Assert.Same(start, img.sprite);
            EngineLoop.SetJoystickNames("Controller (XBOX 360 For Windows)");
            Step();
            Assert.Same(input.xbox360ControllerImage, img.sprite);
            EngineLoop.SetJoystickNames("Generic xbox 360 pad");
            Step();
            Assert.Same(input.keyboardImage, img.sprite);
        }

        [Fact]
        public void UiScaleFollowsScreen()
        {
            var cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.pixelWidth = 1920;
            cam.pixelHeight = 1080;
            var go = new GameObject("Panel");
            var rt = go.AddComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(5, 7);
            var ui = go.AddComponent<AutoScaleUI>();
            ui.scaleAtStandard = 0.5f;
            ui.scalePosX = true;
            ui.posXAtStandard = 100;
            Step();
            Assert.Equal(0.675f, go.transform.localScale.x, 4);
            Assert.Equal(new Vector2(135, 7), rt.anchoredPosition);

            ui.mode = AutoScaleUI.ScaleMode.FitWidth;
            Step();
            Assert.Equal(0.75f, go.transform.localScale.y, 4);
            ui.mode = AutoScaleUI.ScaleMode.FitSmallest;
            Step();
            Assert.Equal(0.675f, go.transform.localScale.y, 4);
            ui.mode = AutoScaleUI.ScaleMode.FitBiggest;
            cam.pixelHeight = 1600;
            Step();
            Assert.Equal(1f, go.transform.localScale.y, 4);
        }
    }
}
