/*
 * Tests of the character selection scene. Each test starts the program at that scene through Game,
 * then drives it with host commands, direct signal dispatches and mouse input stepped one 1/30 s
 * frame at a time through Engine. It checks the printed hierarchy, the inventory, currency and
 * analytics models, and the log. The helpers share static state. Sel, Char and SliderX find scene
 * objects afresh on each call, so they always refer to the scene opened last. Gestures subscribes
 * to the touch kit singleton. Tap and Touch advance the engine, so every later assertion depends
 * on the frames already run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using LitJson;
using TabTale;
using TabTale.Analytics;
using TabTale.RunnerCore;
using TabTale.RunnerCore.HollywoodRush;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class CharacterSelectionTests
	{
		/// <summary>
		/// The callback goes to Example.Program.Start. The tests use it to set up inventory, item
		/// config and progress that the scene has to see when it opens.
		/// </summary>
		private static Game Open(Action<Game> before = null)
		{
			return new Game("CharacterSelection", before);
		}

		private static CharacterSelection Sel
		{
			get { return Game.Find<CharacterSelection>("CharacterSelection"); }
		}

		/// <summary>
		/// Returns null when no character has that item config id.
		/// </summary>
		private static CharacterData Char(string id)
		{
			return Sel.characters.Find(c => c.itemConfigID == id);
		}

		/// <summary>
		/// Adds one unit of the item. SetItemInUse is called only when inUse is asked for, so an
		/// owned item otherwise stays unselected.
		/// </summary>
		private static void Own(Game g, string id, bool inUse = false)
		{
			g.Get<InventoryStateModel>().IncreaseQuantity(id, 1);
			if (inUse)
			{
				g.Get<InventoryStateModel>().SetItemInUse(id);
			}
		}

		// Taps the character n places further than the current one and lets the slider settle.
		private static string Tap(Game g, int n)
		{
			// The x position steps 72 px per slot from the centre at 640. For example, n = -2 taps
			// at 496, and n = 2 taps at 784. The 30 frames let the slide finish before printing.
			g.Run("tap " + (640 + 72 * n) + " 360", "frames 30");
			return g.Print();
		}

		// Holds the mouse at each point for one frame, then releases at the last one.
		private static void Touch(params float[] xy)
		{
			// Expects an even number of values, at least two. The values are read as x,y pairs. A
			// touch of k points lasts k + 1 frames, counting the release.
			for (int i = 0; i < xy.Length; i += 2)
			{
				Input.SetMouse(new Vector3(xy[i], xy[i + 1], 0f), true);
				Engine.Step(1f / 30f);
			}
			Input.SetMouse(new Vector3(xy[xy.Length - 2], xy[xy.Length - 1], 0f), false);
			Engine.Step(1f / 30f);
		}

		// A point held still for the given frames after the first.
		private static float[] Hold(float x, float y, float x2, int frames)
		{
			// Yields one point at (x, y), then `frames` points at (x2, y). When x2 differs, the
			// pointer moves once and then stays still. For example, Hold(100, 100, 104, 9) gives
			// ten points.
			List<float> p = new List<float> { x, y };
			for (int i = 0; i < frames; i++)
			{
				p.Add(x2);
				p.Add(y);
			}
			return p.ToArray();
		}

		private static List<string> Gestures()
		{
			List<string> log = new List<string>();
			// The handlers are added to the singleton and never removed. Each call therefore adds
			// another logger.
			TTouchKit k = TTouchKit.instance;
			k.tapGestureEvent += p => log.Add("tap");
			k.swipeGestureEvent += (p, power, d) => log.Add("swipe " + d);
			k.DragGestureStartEvent += p => log.Add("dragstart");
			k.DragGestureEvent += (c, p) => log.Add("drag " + c.x);
			k.DragGestureEndEvent += (c, p, t) => log.Add("dragend");
			k.LongpressGestureStartEvent += p => log.Add("press");
			k.LongpressGestureEndEvent += (p, t) => log.Add("pressend");
			return log;
		}

		// A drag of n 30 px steps (to the left when negative) after the given still frames.
		private static void Slide(int n, int still)
		{
			// Slide(-3, 12) gives 13 points at 640, then 610, 580 and 550. The drag runs over 16
			// points and 17 frames, with the last frame being the release.
			List<float> p = new List<float>(Hold(640f, 360f, 640f, still));
			for (int i = 1; i <= Math.Abs(n); i++)
			{
				p.Add(640f + 30f * Math.Sign(n) * i);
				p.Add(360f);
			}
			Touch(p.ToArray());
		}

		private static float SliderX
		{
			// The slider's local x is -i when slot i is centred. For example, slot 9 reads -9.
			get { return Game.Find<SlotSlider>("CharacterSlider").slider.localPosition.x; }
		}

		// Opens with the character in use current on its slot, its preview and its button.
		[Fact]
		public void Opens()
		{
			// CheerGirl is set in use before the scene opens, so she starts current at index 2.
			Game g = Open(x =>
			{
				Own(x, "BennyHipster");
				Own(x, "CheerGirl", true);
			});
			string p = g.Run("frames 30").Print();
			string[] ids = { "BennyHipster", "CasCasualkovich", "CheerGirl", "HungryGirl", "HanSolo", "IronMetal", "KawaiChan", "MerlinMonroe", "NirvanaGirl", "SurferDood" };
			for (int i = 0; i < ids.Length; i++)
			{
				Assert.Contains("Slot" + i + "\n      " + ids[i] + "\n", p);
			}
			Assert.Equal("CheerGirl", Sel.currentCharacter.itemConfigID);
			Assert.Contains("CharName \"Cheer Girl\"\n  ButtonSelected\nCharacterPreview\n  CheerGirlPreview\nCharacterSlider", p);
			Assert.Contains("CheerGirl\n        Model\n        SelectedIcon", p);
			// The current slot is centred, so its character sits at world x 0.
			Assert.Equal(0f, Sel.characters[2].transform.position.x, 3);
			Assert.Equal("MysteryMat", Char("HungryGirl").slotModel.GetComponent<Renderer>().material.name);
			Assert.Equal("CheerGirl_Body", Char("CheerGirl").slotModel.GetComponent<Renderer>().material.name);
			// From CheerGirl at index 2, tapping back two slots reaches BennyHipster at index 0.
			// Benny is owned but not in use, so the button reads Select.
			Assert.Contains("CharName \"Benny Hipster\"\n  ButtonSelect\n", Tap(g, -2));
			Assert.Contains("CharName \"Cas Casualkovich\"\n  ButtonUnlock\n    Price \"5000\"\n    PriceIcon [icon_coin]", Tap(g, 1));
			// One slot past CasCasualkovich is HungryGirl, at index 3. She is unowned and shown as
			// a mystery.
			Assert.Contains("CharName \"???\"\n  ButtonUnlock\n    Price \"30000\"", Tap(g, 2));
		}

		// A tap or a drag slides the slider; the centre trigger makes the character current; neither while the shop is open.
		[Fact]
		public void Browse()
		{
			Game g = Open();
			// The shop is open, so the tap and the drag are both ignored. The current character
			// stays at index 0, the one shown when nothing is in use.
			g.Run("click CharacterSelection onButtonOpenShopCoins", "tap 712 360", "drag 640 360 424 360", "frames 30");
			Assert.Equal("BennyHipster", Sel.currentCharacter.itemConfigID);
			TTShop.instance.Close();
			Tap(g, 2);
			Assert.Equal("CheerGirl", Sel.currentCharacter.itemConfigID);
			// A drag of 84 px to the right moves one slot back, from CheerGirl to CasCasualkovich.
			g.Run("drag 640 360 724 360", "frames 30");
			Assert.Equal("CasCasualkovich", Sel.currentCharacter.itemConfigID);
			// A drag of 216 px to the left is three slots of 72 px. It moves from index 1 to
			// HanSolo at index 4.
			string p = g.Run("drag 640 360 424 360", "frames 30").Print();
			Assert.Equal("HanSolo", Sel.currentCharacter.itemConfigID);
			Assert.Equal(0f, Char("HanSolo").transform.position.x, 3);
			Assert.Contains("CharName \"Han Solo\"\n  ButtonUnlock\n    Price \"50\"\n    PriceIcon [icon_oscar]\nCharacterPreview\n  HanSoloPreview\nCharacterSlider", p);
		}

		// Select keeps only the current character in use, shows its icon and the show-off animation.
		[Fact]
		public void Select()
		{
			Game g = Open(x =>
			{
				Own(x, "BennyHipster", true);
				Own(x, "CasCasualkovich");
			});
			Assert.Contains("ButtonSelect\n", Tap(g, 1));
			Animator a = Char("CasCasualkovich").previewModel.GetComponent<Animator>();
			// The trigger is cleared and the id is set to 2 first, so the final asserts show that
			// the select click itself set both.
			a.ResetTrigger("IdleBreaker");
			a.SetFloat("IdleBreakerID", 2f);
			string p = g.Run("click CharacterSelection onButtonSelectTap").Print();
			InventoryStateModel inv = g.Get<InventoryStateModel>();
			Assert.True(inv.GetItem("CasCasualkovich").inUse);
			Assert.False(inv.GetItem("BennyHipster").inUse);
			Assert.Contains("ButtonSelected\n", p);
			// Exactly one SelectedIcon line shows that the icon left BennyHipster.
			Assert.Single(p.Split('\n'), l => l.Contains("SelectedIcon"));
			Assert.Contains("CasCasualkovich\n        Model\n        SelectedIcon", p);
			Assert.True(a.GetBool("IdleBreaker"));
			Assert.Equal(1f, a.GetFloat("IdleBreakerID"));
		}

		// Unlock with enough currency buys, shows the unlock screen and selects; short opens the shop; unpaid IAP unlocks nothing.
		[Fact]
		public void Unlock()
		{
			Game g = Open();
			Tap(g, 1);
			// Add-coins tops up SOFT currency before the 5000 unlock. The balance then ends at 0.
			g.Run("click CurrencyPanels onButtonAddCoins", "click CharacterSelection OnUnlockCharacter");
			Assert.True(UnlockScreen.screenActive);
			Assert.Contains("UnlockScreen: CasCasualkovich unlocked", g.Log);
			Assert.Equal(0, g.Get<CurrencyStateModel>().GetCurrencyAmount(Currency.Type.SOFT));
			// While the unlock screen is open, a second unlock click logs no second purchase.
			g.Run("click CharacterSelection OnUnlockCharacter");
			Assert.Single(g.Log.Split('\n'), l => l.Contains("Unlocking character CasCasualkovich"));
			string p = g.Run("back").Print();
			Assert.False(UnlockScreen.screenActive);
			Assert.True(g.Get<InventoryStateModel>().GetItem("CasCasualkovich").inUse);
			Assert.Contains("CharName \"Cas Casualkovich\"\n  ButtonSelected\n", p);
			// From CasCasualkovich, three slots on is HanSolo. He costs 50 HARD, which the player
			// lacks, so the shop opens on the HARD tab.
			Tap(g, 3);
			g.Run("click CharacterSelection OnUnlockCharacter");
			Assert.True(TTShop.screenActive);
			Assert.Equal(Currency.Type.HARD, TTShop.instance.currentTab);
			Assert.Null(g.Get<InventoryStateModel>().GetItem("HanSolo"));
			g.Run("back");
			// Two slots on from index 4 is KawaiChan, an IAP item. No success answer has been set,
			// so billing reports Failed.
			Tap(g, 2);
			g.Run("click CharacterSelection OnUnlockCharacter");
			Assert.Contains("Billing: PurchaseItem hr_char_kawaichan -> Failed", g.Log);
			Assert.Null(g.Get<InventoryStateModel>().GetItem("KawaiChan"));
			Assert.False(UnlockScreen.screenActive);
			Assert.Contains("ButtonIAP\n    Price \"1.99 USD\"", g.Print());
		}

		// Rule: a paid IAP unlocks, selects and reports a real-money transaction.
		[Fact]
		public void UnlockPaths()
		{
			Game g = Open();
			// Six slots from BennyHipster is KawaiChan.
			Tap(g, 6);
			g.Get<BillingService>().SetNextPurchaseAnswer(BillingResult.Status.Success);
			string p = g.Run("click CharacterSelection OnUnlockCharacter").Print();
			Assert.True(g.Get<InventoryStateModel>().GetItem("KawaiChan").inUse);
			Assert.True(UnlockScreen.screenActive);
			Assert.Contains("ButtonSelected\n", p);
			// The price of 1.99 USD is reported as 199 in the analytics line.
			Assert.Contains(g.Get<AnalyticsService>().lines, l => l.Contains("KawaiChan") && l.Contains("199") && l.Contains("USD"));
		}

		// Shop buttons and refreshes; the back key and the back button go to the map.
		[Fact]
		public void BackShopRefresh()
		{
			Game g = Open();
			g.Run("click CharacterSelection onButtonOpenShopEdgars");
			Assert.True(TTShop.screenActive);
			Assert.Equal(Currency.Type.HARD, TTShop.instance.currentTab);
			g.Run("click CharacterSelection onButtonOpenShopCoins");
			Assert.Equal(Currency.Type.SOFT, TTShop.instance.currentTab);
			g.Get<CurrencyStateModel>().IncreaseCurrency(Currency.Type.SOFT, 5000);
			Own(g, "BennyHipster");
			// Closing the shop refreshes the screen. The coins count appears as 5,000, and the
			// newly owned Benny shows Select.
			string p = g.Run("back").Print();
			Assert.False(TTShop.screenActive);
			Assert.Contains("CoinsAmount \"5,000\"", p);
			Assert.Contains("ButtonSelect\n", p);
			// A model sync puts the shown owned character in use.
			g.Get<ModelSyncCompletedSignal>().Dispatch();
			Assert.True(g.Get<InventoryStateModel>().GetItem("BennyHipster").inUse);
			Assert.Contains("ButtonSelected\n", g.Print());
			Own(g, "CasCasualkovich");
			Tap(g, 1);
			// A successful social login selects the shown owned character the same way.
			g.Get<SocialNetworkLoginCompletedSignal>().Dispatch(true, "");
			Assert.True(g.Get<InventoryStateModel>().GetItem("CasCasualkovich").inUse);
			Own(g, "CheerGirl");
			Tap(g, 1);
			// Completing the unlock screen selects CheerGirl and takes CasCasualkovich out of use.
			g.Get<UnlockScreenCompletedSignal>().Dispatch();
			Assert.True(g.Get<InventoryStateModel>().GetItem("CheerGirl").inUse);
			Assert.False(g.Get<InventoryStateModel>().GetItem("CasCasualkovich").inUse);
			// A sync while an unowned character shows keeps the selection.
			Tap(g, 1);
			g.Get<ModelSyncCompletedSignal>().Dispatch();
			Assert.True(g.Get<InventoryStateModel>().GetItem("CheerGirl").inUse);
			Assert.False(Char("HungryGirl").inUse);
			// The screen's handlers leave the shop and a touch kit that outlive it.
			UnityEngine.Object.DontDestroyOnLoad(TTouchKit.instance);
			g.Run("back");
			Assert.Equal("Map", Application.loadedLevelName);
			Assert.DoesNotContain(Game.Handlers(TTShop.instance, "onShopClosedEvent"), h => h is CharacterSelection);
			Assert.DoesNotContain(Game.Handlers(TTouchKit.instance, "tapGestureEvent"), h => h is CharacterSelection);
			// A fresh scene checks the on-screen back button separately from the back key.
			Open(x => Own(x, "BennyHipster", true)).Run("click CharacterSelection onButtonBackTap");
			Assert.Equal("Map", Application.loadedLevelName);
		}

		// A drag moves the slider, release snaps to the nearest slot (a flick one further), the ends spring back, centre slots grow.
		[Fact]
		public void Slider()
		{
			Game g = Open();
			SlotSlider s = Game.Find<SlotSlider>("CharacterSlider");
			// Twelve still frames make the drag slow, so the release snaps to the nearest slot,
			// -1.
			Slide(-3, 12);
			Assert.InRange(SliderX, -1.5f, -1.3f);
			g.Run("frames 20");
			Assert.Equal(-1f, SliderX);
			Assert.Equal("CasCasualkovich", Sel.currentCharacter.itemConfigID);
			// With no still frames the same drag counts as a flick. It lands two slots further, at
			// -3.
			Slide(-3, 0);
			g.Run("frames 20");
			Assert.Equal(-3f, SliderX);
			Assert.Contains("CharName \"???\"", g.Print());
			s.SlideToNode(s.slots[0], 0f);
			// Dragging right at slot 0 overshoots the end, then springs back to 0.
			Slide(2, 12);
			Assert.True(SliderX > 0f);
			g.Run("frames 15");
			Assert.Equal(0f, SliderX);
			// Halfway between slots 0 and 1, both slots grow to 1.125. Slot 2, one slot off
			// centre, stays at scale 1.
			s.slider.localPosition = new Vector3(-0.5f, 0f, 0f);
			g.Run("frames 1");
			Assert.Equal(1.125f, s.slots[0].localScale.x, 3);
			Assert.Equal(1.125f, s.slots[1].localScale.x, 3);
			Assert.Equal(1f, s.slots[2].localScale.x, 3);
		}

		// Rule: slot snapping rounds, flicks one further in the drag direction, the far end springs back, a fast release eases on.
		[Fact]
		public void SliderSnapAndEnds()
		{
			Game g = Open();
			SlotSlider s = Game.Find<SlotSlider>("CharacterSlider");
			// Starts centred on slot 4, at -4.
			s.SlideToNode(s.slots[4], 0f);
			// A fast flick of 60 px to the right lands at -2.
			Slide(2, 0);
			g.Run("frames 20");
			Assert.Equal(-2f, SliderX);
			// A slow drag of 30 px to the left moves one slot, from -2 to -3.
			Slide(-1, 12);
			g.Run("frames 20");
			Assert.Equal(-3f, SliderX);
			s.SlideToNode(s.slots[9], 0f);
			// Dragging past the last slot pulls the slider beyond -9, and it springs back.
			Slide(-1, 12);
			Assert.True(SliderX < -9f);
			g.Run("frames 15");
			Assert.Equal(-9f, SliderX);
			Assert.Equal("SurferDood", Sel.currentCharacter.itemConfigID);
			// A fast release eases on to the slot that its speed predicts.
			Touch(640f, 360f, 710f, 360f);
			Assert.True(s.slideEnded);
			g.Run("frames 5");
			Assert.InRange(SliderX, -7f, -1f);
			g.Run("frames 90");
			Assert.Equal(0f, SliderX, 2);
			Assert.Equal("BennyHipster", Sel.currentCharacter.itemConfigID);
		}

		// Tap, swipe with direction, drag start/move/end and long press from mouse input.
		[Fact]
		public void Touches()
		{
			Open();
			List<string> log = Gestures();
			// A host tap gives a zero-length drag around the tap event.
			Example.Program.Run("tap 100 100");
			Assert.Equal("dragstart,drag 100,drag 100,tap,dragend", string.Join(",", log));
			log.Clear();
			Example.Program.Run("drag 100 100 600 100");
			Assert.Equal("dragstart", log[0]);
			// The drag passes x 350, halfway from 100 to 600, and ends as a right swipe.
			Assert.Contains("drag 350", log);
			Assert.Equal("swipe RIGHT,dragend", string.Join(",", log.Skip(log.Count - 2)));
			log.Clear();
			// Eight still frames after the first point produce a long press inside the drag.
			Touch(Hold(100f, 100f, 100f, 8));
			Assert.Equal("dragstart,press,pressend,dragend", string.Join(",", log.Where(l => !l.StartsWith("drag "))));
		}

		// Rule: the tap, long-press and swipe boundaries of distance, time and direction.
		[Fact]
		public void TouchBoundaries()
		{
			Open();
			List<string> log = Gestures();
			Func<float[], string> kind = xy =>
			{
				log.Clear();
				Touch(xy);
				return string.Join(",", log.Where(l => !l.StartsWith("drag")));
			};
			// Five held frames give a tap and six give a long press. That is the time boundary.
			Assert.Equal("tap", kind(Hold(100f, 100f, 100f, 5)));
			Assert.Equal("press,pressend", kind(Hold(100f, 100f, 100f, 6)));
			// After one frame at 100, the pointer holds at x2. A 4 px shift still counts as a long
			// press, 5 px gives a tap, and 6 px gives neither.
			Assert.Equal("press,pressend", kind(Hold(100f, 100f, 104f, 9)));
			Assert.Equal("tap", kind(Hold(100f, 100f, 105f, 9)));
			Assert.Equal("", kind(Hold(100f, 100f, 106f, 9)));
			// A single move of 2 px is a tap, while 3 px is a swipe.
			Assert.Equal("tap", kind(new float[] { 100f, 100f, 102f, 100f }));
			Assert.Equal("swipe RIGHT", kind(new float[] { 100f, 100f, 103f, 100f }));
			Assert.Equal("swipe LEFT", kind(new float[] { 100f, 100f, 50f, 100f }));
			// A diagonal of 10 px each way reads as UP.
			Assert.Equal("swipe UP", kind(new float[] { 100f, 100f, 110f, 110f }));
			Assert.Equal("swipe DOWN", kind(new float[] { 100f, 100f, 100f, 80f }));
			// The move goes out 20 px, back, then 10 px up, and is reported as RIGHT.
			Assert.Equal("swipe RIGHT", kind(new float[] { 100f, 100f, 120f, 100f, 100f, 100f, 100f, 110f }));
			// A steady move of 10 px per frame over 16 points gives neither a tap nor a swipe.
			float[] slow = Enumerable.Range(0, 16).SelectMany(i => new[] { 100f + 10f * i, 100f }).ToArray();
			Assert.Equal("", kind(slow));
		}

		// Idle plays; idle breaks come at random intervals with the chance, not during a Breaker state; show-off is id 1.
		[Fact]
		public void IdleBreaks()
		{
			Game g = Open();
			IdleBreaker b = Char("BennyHipster").previewModel.GetComponent<IdleBreaker>();
			Animator a = b.animator;
			Assert.Equal("Idle", a.currentState);
			// A negative chance never plays a break, so the trigger stays unset over 90 frames.
			b.chanceToPlay = -1;
			a.ResetTrigger("IdleBreaker");
			g.Run("frames 90");
			Assert.False(a.GetBool("IdleBreaker"));
			b.chanceToPlay = 100;
			// While the animator is in the IdleBreak state, no trigger is set even at chance 100.
			a.Play("IdleBreak");
			g.Run("frames 90");
			Assert.False(a.GetBool("IdleBreaker"));
			a.Play("Idle");
			g.Run("frames 80");
			Assert.True(a.GetBool("IdleBreaker"));
			// Ordinary breaks choose id 1 or 2, and show-off always sets 1.
			Assert.Contains(a.GetFloat("IdleBreakerID"), new[] { 1f, 2f });
			b.PlayShowoffAnimation();
			Assert.Equal(1f, a.GetFloat("IdleBreakerID"));
		}

		// A mystery character's body renderers wear the mystery material; the captured defaults come back.
		[Fact]
		public void Mystery()
		{
			Open();
			foreach (Transform m in new[] { Char("IronMetal").slotModel, Char("IronMetal").previewModel })
			{
				Renderer r = m.GetComponent<Renderer>();
				Assert.Equal("MysteryMat", r.material.name);
				// setNormalPreview puts back the body material that the model had before it was
				// hidden.
				m.GetComponent<MysteryLook>().setNormalPreview();
				Assert.Equal("IronMetal_Body", r.material.name);
			}
		}

		// Rule: unlock type precedence IAP > restriction (State, Item) > first cost (SOFT, else HARD) > NONE; owned skips it; mystery by presence.
		[Fact]
		public void TypePrecedence()
		{
			Game g = Open(x =>
			{
				ItemConfigModel c = x.Get<ItemConfigModel>();
				// KawaiChan gains a restriction and MerlinMonroe a HARD cost. Both keep their
				// higher-ranked types, IAP and collectable.
				c.GetConfig("KawaiChan").restrictions.Add(new GameElementData(GameElementType.State, "Clapperboard", 5));
				c.GetConfig("MerlinMonroe").costs.Add(GameElementData.CreateCurrency(Currency.Type.HARD, 10));
				c.GetConfig("NirvanaGirl").costs.Add(GameElementData.CreateCurrency(Currency.Type.SOFT, 10));
				// HanSolo still reads as a mystery when the property's value is "false".
				c.GetConfig("HanSolo").properties.Add(new GenericPropertyData { id = "mystery", value = "false" });
				// With no costs left and no other condition, SurferDood's type is NONE.
				c.GetConfig("SurferDood").costs.Clear();
				// Owning HungryGirl sets her type to NONE and shows her normal material.
				Own(x, "HungryGirl");
				// Clapperboard progress of 12 is shown against 30 in the collectable panel.
				x.Get<ProgressStateModel>().IncreaseProgress("Clapperboard", 12);
			});
			string types = string.Join(",", Sel.characters.Select(c => c.type + (c.mystery ? "?" : "")));
			Assert.Equal("SOFT,SOFT,SOFT,NONE,HARD?,HARD?,IAP,COLLECTABLE?,FACEBOOK,NONE?", types);
			Assert.Equal("HungryGirl_Body", Char("HungryGirl").slotModel.GetComponent<Renderer>().material.name);
			Assert.Contains("CharName \"Hungry Girl\"\n  ButtonSelect\n", Tap(g, 3));
			Assert.Contains("CharName \"???\"\n  ButtonUnlock\n    Price \"50\"", Tap(g, 1));
			Assert.Contains("ButtonIAP\n    Price \"1.99 USD\"", Tap(g, 2));
			Assert.Contains("CollectablePanel\n    Progress \"12/30\"\n    Icon [clapperboard_icon]", Tap(g, 1));
			Assert.Contains("CharName \"Nirvana Girl\"\n  ButtonShare\n", Tap(g, 1));
			// A NONE mystery character shows no action button at all.
			Assert.Contains("CharName \"???\"\nCharacterPreview", Tap(g, 1));
		}

		// A dispatched ReportSegmentsSignal sends one custom report with the segments as a JSON array.
		[Fact]
		public void ReportSegments()
		{
			Game g = Open();
			List<LevelSegment> s = new List<LevelSegment> { new LevelSegment("A", 1, 3, 1), new LevelSegment("B", 2, 5, 0) };
			g.Get<ReportSegmentsSignal>().Dispatch(s);
			List<string> r = g.Get<AnalyticsService>().lines.FindAll(l => l.StartsWith("CustomReport"));
			// Each segment's fields appear in argument order as id, level, spawns and deaths, with
			// platform Android added. Both segments go in one report.
			Assert.Equal(new[] { "CustomReport analytics/segmentReport [{\"segmentId\":\"A\",\"level\":1,\"numberOfSpawns\":3,\"numberOfDeaths\":1,\"platform\":\"Android\"},{\"segmentId\":\"B\",\"level\":2,\"numberOfSpawns\":5,\"numberOfDeaths\":0,\"platform\":\"Android\"}]" }, r);
		}

		// AccessToken rejects a missing token, user id, permissions or expiry; ToJson writes the LoginResult keys.
		[Fact]
		public void Token()
		{
			DateTime exp = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			string[] perms = { "public_profile", "email" };
			Assert.Equal("tokenString", Assert.Throws<ArgumentNullException>(() => new AccessToken(null, "u", exp, perms)).ParamName);
			// An empty token is rejected like a null one, with ArgumentNullException.
			Assert.Equal("tokenString", Assert.Throws<ArgumentNullException>(() => new AccessToken("", "u", exp, perms)).ParamName);
			Assert.Equal("userId", Assert.Throws<ArgumentNullException>(() => new AccessToken("t", "", exp, perms)).ParamName);
			// The minimum DateTime expiry is rejected, and one tick later is accepted, as the last
			// assert shows.
			Assert.Throws<ArgumentException>(() => new AccessToken("t", "u", DateTime.MinValue, perms));
			Assert.Equal("permissions", Assert.Throws<ArgumentNullException>(() => new AccessToken("t", "u", exp, null)).ParamName);
			// ToJson is not public, so it is called through reflection and its string is parsed
			// back as JSON.
			Func<AccessToken, JsonData> json = t => JsonMapper.ToObject((string)typeof(AccessToken).GetMethod("ToJson", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, null));
			JsonData j = json(new AccessToken("tok", "42", exp, perms));
			Assert.Equal("public_profile,email", (string)j["permissions"]);
			// The expiry is written as Unix seconds in a string.
			Assert.Equal("1893456000", (string)j["expiration_timestamp"]);
			Assert.Equal("tok", (string)j["access_token"]);
			Assert.Equal("42", (string)j["user_id"]);
			// An empty permissions array joins to an empty string.
			Assert.Equal("", (string)json(new AccessToken("t", "u", DateTime.MinValue.AddTicks(1), new string[0]))["permissions"]);
		}
	}
}
