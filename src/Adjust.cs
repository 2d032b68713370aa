/*
 * Holds one shared Adjust instance, created by the static constructor; every tracking and
 * lifecycle method has an empty body, so calls return without effect.
 */
using UnityEngine;
using System;

public class Adjust
{
	public static Adjust Instance;

	private AndroidJavaClass _plugin;

	static Adjust()
	{
		if (Instance == null)
		{
			Instance = new Adjust();
			return;
		}

		throw new Exception("init adjust error!");
	}

	public Adjust()
	{
	}

	public void onCreate()
	{
	}

	private void runOnUiThread()
	{
	}

	public void TrackEvent(string code)
	{
	}

	public void TrackRevenue(string code, float price)
	{
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}
}
