// Stand-in for the IronSource ad SDK (not the real one): no ad is ever available; loading or
// showing one fires the failure events on a later frame.
using System;
using UnityEngine;

/// <summary>
/// init posts a single availability change of false, and each load or show posts its failure event
/// with a NoAd error. A posted call reads the event field only when it runs, so just the handlers
/// subscribed by then hear it. onApplicationPause does nothing.
/// </summary>
public class IronSource
{
	public static IronSource Agent { get; } = new IronSource();

	public void init( string appKey, params string[] adUnits )
	{
		EngineLoop.Post( () => IronSourceEvents.Fire( IronSourceEvents.onRewardedVideoAvailabilityChangedEvent, false ) );
	}

	public bool isRewardedVideoAvailable() { return false; }

	public void showRewardedVideo( string placementName )
	{
		EngineLoop.Post( () => IronSourceEvents.Fire( IronSourceEvents.onRewardedVideoAdShowFailedEvent, IronSourceError.NoAd() ) );
	}

	public void loadInterstitial()
	{
		EngineLoop.Post( () => IronSourceEvents.Fire( IronSourceEvents.onInterstitialAdLoadFailedEvent, IronSourceError.NoAd() ) );
	}

	public void showInterstitial( string placementName )
	{
		EngineLoop.Post( () => IronSourceEvents.Fire( IronSourceEvents.onInterstitialAdShowFailedEvent, IronSourceError.NoAd() ) );
	}

	public void onApplicationPause( bool isPaused ) { }
}

public static class IronSourceAdUnits
{
	public const string REWARDED_VIDEO = "rewardedvideo";
	public const string INTERSTITIAL = "interstitial";
}

/// <summary>The SDK's events; a frame reset drops every subscriber.</summary>
public static class IronSourceEvents
{
	static IronSourceEvents()
	{
		EngineLoop.Resetting += Clear;
	}

	public static Action onRewardedVideoAdOpenedEvent;
	public static Action onRewardedVideoAdClosedEvent;
	public static Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static Action onRewardedVideoAdStartedEvent;
	public static Action onRewardedVideoAdEndedEvent;
	public static Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
	public static Action onInterstitialAdReadyEvent;
	public static Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static Action onInterstitialAdShowSucceededEvent;
	public static Action<IronSourceError> onInterstitialAdShowFailedEvent;
	public static Action onInterstitialAdClickedEvent;
	public static Action onInterstitialAdOpenedEvent;
	public static Action onInterstitialAdClosedEvent;

	internal static void Fire<T>( Action<T> handlers, T arg )
	{
		if ( handlers != null ) handlers( arg );
	}

	static void Clear()
	{
		onRewardedVideoAdOpenedEvent = null;
		onRewardedVideoAdClosedEvent = null;
		onRewardedVideoAvailabilityChangedEvent = null;
		onRewardedVideoAdStartedEvent = null;
		onRewardedVideoAdEndedEvent = null;
		onRewardedVideoAdRewardedEvent = null;
		onRewardedVideoAdShowFailedEvent = null;
		onInterstitialAdReadyEvent = null;
		onInterstitialAdLoadFailedEvent = null;
		onInterstitialAdShowSucceededEvent = null;
		onInterstitialAdShowFailedEvent = null;
		onInterstitialAdClickedEvent = null;
		onInterstitialAdOpenedEvent = null;
		onInterstitialAdClosedEvent = null;
	}
}

/// <summary>A rewarded placement's reward (never given here).</summary>
public class IronSourcePlacement
{
}

public class IronSourceError
{
	readonly int m_code;
	readonly string m_description;

	public IronSourceError( int code, string description )
	{
		m_code = code;
		m_description = description;
	}

	internal static IronSourceError NoAd() { return new IronSourceError( 509, "No ads to show" ); }

	public override string ToString() { return m_code + " : " + m_description; }
}
