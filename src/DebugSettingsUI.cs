/*
 * Feeds the DebugSettings singleton to the generic UICreator and forwards save, restore-defaults
 * and delete to it.
 */
using UnityEngine;

public class DebugSettingsUI : UICreator<DebugSettings>
{	
	public override object GetObject()
	{
		return DebugSettings.instance;
	}
	
	public void Save()
	{
		DebugSettings.instance.Save();
	}
	
	public void RestoreDefaults()
	{
		DebugSettings.instance.RestoreDefaults();
		RecreateUI();
	}
	
	public void Delete()
	{
		DebugSettings.Delete();
	}
}
