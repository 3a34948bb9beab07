using UnityEngine;
using UnityEngine.UI;

public class InfoCardScaleDebugger : MonoBehaviour
{
	public GameObject compareButton;
	public Button selectWrestlerButton;
	
	public GameObject benchmarkCard;
	public FullBodyWrestler wrestlerCard;
	bool showBenchmark = false;

    #if UNITY_EDITOR
	bool debugMode = true;
    #else
    bool debugMode = false;
    #endif

	void OnEnable()
	{
    	compareButton.gameObject.SetActive(debugMode);
    	selectWrestlerButton.gameObject.SetActive(debugMode);

		if(!DebugMenu.showFullBodyScaleParameter)
			return;

		wrestlerCard.SetWrestler(MetaGame.player.tagTeams[0].wrestlers[0]);
	}

	public void OnPressStart()
	{
		showBenchmark = true;
	}

	public void OnPressEnd()
	{
		showBenchmark = false;
	}

	void Update()
	{
		if(!debugMode)
			return;

		if(showBenchmark && !benchmarkCard.activeSelf)
			benchmarkCard.SetActive(true);
		else if(!showBenchmark && benchmarkCard.activeSelf)
			benchmarkCard.SetActive(false);

    	if(Input.GetKeyDown(KeyCode.Space))
    	{
    		showBenchmark = true;
    	}

    	if(Input.GetKeyUp(KeyCode.Space)) 
    	{
    		showBenchmark = false;
    	}
	}
	
	public void SelectWrestler()
	{
		MetaGame.screens.CloseScreen();
		
		MetaGame.screens.ShowTab("dlg_pickwrestler", x => 
		{
			PickWrestler.filterCallback = null;
			PickWrestler.selectionCallback = (selected) => 
			{
				InfoCard.wrestlerCard = selected;
				MetaGame.screens.ShowScreen("infocard", null, false);
			};
			PickWrestler.disabledFilterCallback = null;
			PickWrestler.useDefs = true;
			PickWrestler.compareWrestler = null;
			PickWrestler.showExpand = false;
			PickWrestler.showLockers = false;
			PickWrestler.lockerCallback = null;
			PickWrestler.headerText = "Select something";
		}, false, true);
	}
}
