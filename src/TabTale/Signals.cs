/*
 * Strongly typed strange signal types; each generic argument list is the payload every listener
 * receives on dispatch, so the completion, request and done signals without arguments carry
 * nothing, while the others pass booleans, strings or game data along.
 */
using strange.extensions.signal.impl;

namespace TabTale
{
	// Each is bound once by GameContext; GameContext joins the request signals to the services.
	public class ModelSyncCompletedSignal : Signal
	{
	}

	public class SocialNetworkLoginCompletedSignal : Signal<bool, string>
	{
	}

	public class UnlockScreenCompletedSignal : Signal
	{
	}

	public class RequestShowAchievementsSignal : Signal
	{
	}

	public class RequestInterstitialSignal : Signal
	{
	}

	public class InterstitialDoneSignal : Signal<LocationResult>
	{
	}

	public class RequestRewardedAdsSignal : Signal<GameElementData>
	{
	}

	public class RewardedAdResultSignal : Signal<bool, GameElementData>
	{
	}

	public class OpenMysteryBoxSignal : Signal<ItemConfigData>
	{
	}

	public class MysteryBoxOpenedSignal : Signal<MysteryBoxData>
	{
	}
}
