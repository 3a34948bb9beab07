/*
 * Debug-panel button handlers that force round outcomes and toggle fast auto-play. Outside PvP,
 * Win and Lose deal a large fixed damage to every living wrestler on one side and then end the
 * round through Match. In PvP they cripple that team instead. Every handler finishes by resuming
 * play through the pause menu's OnContinue.
 */
using UnityEngine;

public class DebugButton : MonoBehaviour
{
	public RectTransform debugPanel;

	public void OnDebugClick()
	{
		debugPanel.gameObject.SetActive( !debugPanel.gameObject.activeSelf );
	}

	public void OnWinClick()
	{
		if( Match.instance.replayController.IsPvP )
		{
			BoutProgress.instance.opposingTeam.Cripple( true );
		}
		else
		{
			BoutProgress.instance.opposingTeam.EachWrestler( true, ( Wrestler w ) =>
			{
				if( !w.dead ) w.health.ApplyDamageWithoutDiscounting( 100000 );
			} );
	
			BoutProgress.instance.roundNumber = 2;
			Match.instance.EndRound( MetaGame.Round.ResultType.Win, true );
		}

		Match.instance.pauseMenu.OnContinue();
	}

	public void OnLoseClick()
	{
		if( Match.instance.replayController.IsPvP )
		{
			BoutProgress.instance.playerTeam.Cripple( true );
		}
		else
		{
			BoutProgress.instance.playerTeam.EachWrestler( true, ( Wrestler w ) =>
			{
				if( !w.dead ) w.health.ApplyDamageWithoutDiscounting( 100000 );
			} );
			Match.instance.EndRound( MetaGame.Round.ResultType.Lose, false );
		}

		Match.instance.pauseMenu.OnContinue();
	}

	public void OnSimulateClick()
	{
		DebugSettings.instance.autoPlay = !DebugSettings.instance.autoPlay;

		// Auto-play runs time at 30x and turning it off returns it to 1x. The same value is stored
		// in standardTimeRate, which DebugSettings.HighSpeed compares against 30.
		Time.timeScale = DebugSettings.instance.standardTimeRate = DebugSettings.instance.autoPlay ? 30 : 1;

		Match.instance.pauseMenu.OnContinue();
	}
	
	public void OnNextRoundClick()
	{
		// Holding either Shift key ends the round as a win through the round-end sequence without
		// damaging anyone. Otherwise the opponents are knocked out and the active wrestler is
		// deselected before EndRound.
		if( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
		{
			Match.instance.TriggerRoundEndSequence( MetaGame.Round.ResultType.Win, true );
		}
		else
		{
			BoutProgress.instance.opposingTeam.EachWrestler( true, ( Wrestler w ) =>
			{
				if( !w.dead ) w.health.ApplyDamageWithoutDiscounting( 100000 );
			} );
			if( Match.instance.activeWrestler )
			{
				Match.instance.activeWrestler.Select( false );
			}
			Match.instance.EndRound( MetaGame.Round.ResultType.Win, false );
		}

		Match.instance.pauseMenu.OnContinue();
	}
}
