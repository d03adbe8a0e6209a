/*
 * Rebuilds a list of checkpoint buttons each time the screen opens, one per entry in
 * GlobalStat.checkpoints, and wires each button to send a load-checkpoint event with that entry's
 * id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CheckpointListController : UtilityScreenController 
{
    public RectTransform checkpointPool;
    private List<GameObject> checkpoints;
    private GameObject buttonSample;

    protected override void Init()
    {
        base.Init();
        checkpoints = new List<GameObject>();
        buttonSample = Resources.Load<GameObject>("Prefabs/answerButton");
    }

    public override void OpenScreen()
    {
        InitCheckpoints();
        base.OpenScreen();
    }

    private void InitCheckpoints()
    {
        foreach (GameObject checkpoint in checkpoints)
        {
            // Listeners are removed and the old buttons destroyed so that reopening never stacks
            // duplicates; Destroy is deferred, so Clear drops the references right away.
            checkpoint.GetComponent<Button>().onClick.RemoveAllListeners();
            Destroy(checkpoint);
        }
        checkpoints.Clear();
        for(int i = 0; i < GlobalStat.checkpoints.Count; i++) 
        {
            // The label comes from checkpointsTime at the same index, so that list must be at
            // least as long as checkpoints.
            AddCheckpointButton(GlobalStat.checkpoints[i], GlobalStat.checkpointsTime[i]);
        }
    }

    private void AddCheckpointButton(string checkpointId, string checkpointTitle)
    {
        GameObject spawnBlock = Instantiate(buttonSample);
        checkpoints.Add(spawnBlock);
        spawnBlock.transform.FindChild("text").GetComponent<Text>().text = checkpointTitle;
        AddCheckpointButtonListener(spawnBlock.GetComponent<Button>(), checkpointId);
        // Passing false keeps the prefab's local layout rather than its world position.
        spawnBlock.GetComponent<RectTransform>().SetParent(checkpointPool, false);
    }

    private void AddCheckpointButtonListener(Button button, string id)
    {
        // Because id arrives as a parameter, each delegate captures its own value.
        button.onClick.AddListener(delegate{EventManager.SendLoadCheckpointEvent(id);});
    }
}
