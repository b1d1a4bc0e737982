/*
 * Keeps a flag that blocks map clicks and the last played level number; Awake turns clicks back on
 * after the base wake.
 */
using UnityEngine;
using TabTale.Services.ObjectModel;
using TabTale.Services.StateModel;
using DG.Tweening;
using UnityEngine.UI;
using MoreMountains.NiceVibrations;
using VacuumShaders.CurvedWorld;

public class MapUIPopupControl : TabTale.GameView 
{
	public bool mapClicksDisabled;
	public int lastPlayedLevel;

	protected override void Start () 
	{
		base.Start();
	}

	protected override void Awake()
	{
		base.Awake();
		this.mapClicksDisabled = false;
	}
}
