/*
 * Keeps the twenty most recent rolls and mirrors them as UI panels, newest on top. RecordRoll
 * snapshots the active dice from DieCounter, the total text, and any user values the evaluated
 * expressions read, then builds a collapsed panel whose click calls ExpandContract. ExpandContract
 * builds per-die rows and user value panels from the stored record, or destroys them again. Both
 * set forceUISpaceCalc, which LateUpdate consumes to make the vertical layout recalculate its
 * size. The nested record classes hold values copied at record time plus a reference to each die
 * asset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RollHistory : MonoBehaviour
{
	private static RollHistory _instance;
	/// <summary>
	/// Found on first access by searching the scene, then cached.
	/// </summary>
	public static RollHistory instance {
		get {
			if(_instance == null){
				_instance = FindObjectOfType<RollHistory> ().GetComponent<RollHistory>();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Set whenever panels are added, expanded or collapsed. LateUpdate clears it after nudging the
	/// layout.
	/// </summary>
	bool forceUISpaceCalc = false;
	public VerticalLayoutGroup vertLayoutGroup;

	class ResultRecord 
	{
		public string result;
		public string resultTime;
		public Transform uiTransform;
		public List<DieResult> diceResults;
		public List<UserValueRecord> userValueRecords;

		public bool pinnedDice;
		public bool disregardedDice;
		public bool realisticBiasedDice;
		public bool unrolledDice;
	}

	/// <summary>
	/// Inside this class the name DieResult refers to this nested record, not to the result type
	/// held by the active dice.
	/// </summary>
	class DieResult 
	{
		public string label;
		public string result;
		public Color resultColor;
		
		public bool wasPinned;
		public bool wasDisregarded;
		public bool wasBiased;
		public bool wasExplodedChild;
		public bool wasSpundown;
		public bool wasNotRolled;
		public bool imageDisplay;

		public Die dieSO;
	}

	/// <summary>
	/// setIndex drives the grouping in ExpandContract: consecutive records with the same setIndex
	/// share one panel.
	/// </summary>
	class UserValueRecord 
	{
		public string setName;
		public int setIndex;
		public string valueName;
		public string valueValue;
		public Color valueColor;
	}

	/// <summary>
	/// The newest record is at index 0, and RecordRoll caps the list at 20 entries.
	/// </summary>
	List<ResultRecord> results = new List<ResultRecord>();

	public Transform rollHistoryUIHolder;
	public GameObject resultPanelPrefab;
	public GameObject dieResultPanelPrefab;
	public GameObject userValuesPanelPrefab;
	
	public void RecordRoll() {
		//only record if at least one die is not pinned
		bool hasUnpinnedDice = false;
		// With no active dice, or only pinned ones, nothing is recorded.
		for (int i = 0; i < DieCounter.activeDice.Count; i++) {
			if (!DieCounter.activeDice[i].result.pinned) {
				hasUnpinnedDice = true;
			}
		}
		if (!hasUnpinnedDice) {
			return;
		}

		//build result info
		ResultRecord newRecord = new ResultRecord();
		newRecord.result = DieCounter.instance.totalText.text;

		// Builds HH:MM.SS with zero padding, e.g. 9:05:03 becomes "09:05.03". Each part reads
		// DateTime.Now separately.
		string timeStr = System.DateTime.Now.Hour.ToString();
		if (timeStr.Length == 1) { timeStr = "0" + timeStr; }
		newRecord.resultTime = timeStr + ":";

		timeStr = System.DateTime.Now.Minute.ToString();
		if (timeStr.Length == 1) { timeStr = "0" + timeStr; }
		newRecord.resultTime += timeStr + ".";

		timeStr = System.DateTime.Now.Second.ToString();
		if (timeStr.Length == 1) { timeStr = "0" + timeStr; }
		newRecord.resultTime += timeStr;

		newRecord.diceResults = new List<DieResult>();
		newRecord.userValueRecords = new List<UserValueRecord>();

		newRecord.pinnedDice = false;
		newRecord.disregardedDice = false;
		newRecord.realisticBiasedDice = false;
		newRecord.unrolledDice = false;

		for (int i = 0; i < DieCounter.activeDice.Count; i++) {
			DieResult newDieResult = new DieResult();
			newDieResult.label = DieCounter.activeDice[i].dieSO.label;

			// RandomRange results are stored as numbers, like Number results. Any other face type
			// records an empty string.
			if (DieCounter.activeDice[i].result.faceValueType == FaceValueType.Number || DieCounter.activeDice[i].result.faceValueType == FaceValueType.RandomRange) {
				newDieResult.result = DieCounter.activeDice[i].result.currentValue.ToString();
			} else if (DieCounter.activeDice[i].result.faceValueType == FaceValueType.String) {
				newDieResult.result = DieCounter.activeDice[i].result.currentStringValue;
			} else {
				newDieResult.result = "";
			}

			if (DieCounter.activeDice[i].result.pinned) {
				newRecord.pinnedDice = true;
				newDieResult.wasPinned = true;
			}

			if (DieCounter.activeDice[i].result.disregard || DieCounter.activeDice[i].result.markedToDisregard) {
				newRecord.disregardedDice = true;
				newDieResult.wasDisregarded = true;
			}

			if (DieCounter.activeDice[i].result.isBiased) {
				newRecord.realisticBiasedDice = true;
				newDieResult.wasBiased = true;
			}

			// Sub-expression children share the exploded-child marker.
			if (DieCounter.activeDice[i].result.isExplodedChild || DieCounter.activeDice[i].result.isSubExpressionChild) {
				newDieResult.wasExplodedChild = true;
			}

			if (DieCounter.activeDice[i].result.spundown) {
				newDieResult.wasSpundown = true;
			}

			// Unpinned dice not rolled since the previous record are flagged as unrolled; pinned
			// dice are exempt. wasRolledInLastRecord keeps this outcome on the die after
			// rolledSinceLastRecord is reset at the end.
			if (!DieCounter.activeDice[i].rolledSinceLastRecord) {
				if (!DieCounter.activeDice[i].result.pinned) {
					newRecord.unrolledDice = true;
					newDieResult.wasNotRolled = true;
				}
				
				DieCounter.activeDice[i].wasRolledInLastRecord = false;
			} else {
				DieCounter.activeDice[i].wasRolledInLastRecord = true;
			}

			newDieResult.dieSO = DieCounter.activeDice[i].dieSO;

			//Check if we're image display with no pips and use texture names instead of numbers
			if (newDieResult.dieSO.faces[DieCounter.activeDice[i].result.currentValuesFaceIndex].displayType == FaceDisplayType.Image
			&& !newDieResult.dieSO.faces[DieCounter.activeDice[i].result.currentValuesFaceIndex].pipTexture) {
				newDieResult.imageDisplay = true;
				// ExpandContract later looks this texture name up with DieImages.GetSpriteByName
				// to show the face image instead of text.
				newDieResult.result = newDieResult.dieSO.faces[DieCounter.activeDice[i].result.currentValuesFaceIndex].textureName;
			}

			//Set result color
			newDieResult.resultColor = newDieResult.dieSO.highlightedFaceValueColor;
			if (newDieResult.dieSO.faces[DieCounter.activeDice[i].result.currentValuesFaceIndex].overwriteColour) {
				newDieResult.resultColor = newDieResult.dieSO.faces[DieCounter.activeDice[i].result.currentValuesFaceIndex].customColor;
			}

			newRecord.diceResults.Add(newDieResult);
		}

		//Add any new user var sets into the expression, in order of user var set index
		List<string> userSetValuesFound = new List<string>();
		if (DiceExpression.mainInstance.evaluating) {
			DiceExpression.mainInstance.GetActiveUserValues(ref userSetValuesFound);
		} else {
			//our die hold multiple expressions, one for each die (and possibly each die child)
			for (int i = 0; i < DieCounter.activeDice.Count; i++) {
				// When the main expression is not evaluating, only dice currently evaluating a
				// sub-expression contribute names, all into the same list.
				if (DieCounter.activeDice[i].result.evaluatingSubExpression) {
					DieCounter.activeDice[i].result.diceExpression.GetActiveUserValues(ref userSetValuesFound);
				}
			}
		}

		//Add into our user var records, 
		for (int i = 0; i < userSetValuesFound.Count; i++) {
			//check first to see if we already have this user var in the expression
			bool alreadyContainsVarName = false;

			// Duplicates are detected by value name, so a name read by several expressions is
			// recorded once.
			for (int j = 0; j < newRecord.userValueRecords.Count; j++) {
				if (newRecord.userValueRecords[j].valueName == userSetValuesFound[i]) {
					alreadyContainsVarName = true;
				}
			}

			if (!alreadyContainsVarName) {
				//then make and populate the new user var record
				UserValueRecord newUserVarRecord = new UserValueRecord();

				UserVars.UserVarGroup getGroup = UserVars.GetVarGroup(userSetValuesFound[i]);

				// Names with no user var group are skipped entirely.
				if (getGroup != null) {
					newUserVarRecord.setName = getGroup.varGroupName;
					newUserVarRecord.valueColor = getGroup.groupColor;
					newUserVarRecord.valueName = userSetValuesFound[i];
					newUserVarRecord.valueValue = getGroup.GetVar(userSetValuesFound[i]);
					newUserVarRecord.setIndex = UserVars.GetVarGroupIndex(userSetValuesFound[i]);

					bool passedBeyondSet = false;
					bool inserted = false;

					// Keeps records of one set together: the new record goes right after the first
					// run of records with the same set name, or at the end. Example: [A1, A2, B1]
					// plus A3 gives [A1, A2, A3, B1].
					for (int j = 0; j < newRecord.userValueRecords.Count; j++) {
						if (!inserted) {
							if (newRecord.userValueRecords[j].setName == newUserVarRecord.setName) {
								passedBeyondSet = true;
							} else if (passedBeyondSet) {
								newRecord.userValueRecords.Insert(j, newUserVarRecord);
								inserted = true;
								j = newRecord.userValueRecords.Count;
							}
						}
					}

					if (!inserted) {
						newRecord.userValueRecords.Add(newUserVarRecord);
					}
				}
			}
		}

		//Insert into our roll history
		results.Insert(0, newRecord);

		//Cleanup old roll results in rollhistory/UI
		if (results.Count > 20) {
			if (results[20].uiTransform != null) {
				Destroy(results[20].uiTransform.gameObject);
			}
			results.RemoveAt(20);
		}

		Transform resultPanelTrans = GameObject.Instantiate(resultPanelPrefab).transform;
		resultPanelTrans.SetParent(rollHistoryUIHolder, false);
		// Sibling index 0 keeps the newest panel on top, matching the order of results.
		resultPanelTrans.SetSiblingIndex(0);

		// The prefab must be laid out this way. Child 0 holds the time text and three flag icons
		// (pinned, disregarded, unrolled). Child 1 holds the total, child 2 is the area for
		// expanded die rows, and any later children are user value panels.
		resultPanelTrans.GetChild(0).GetChild(0).GetComponent<Text>().text = newRecord.resultTime;

		if (newRecord.pinnedDice) {
			resultPanelTrans.GetChild(0).GetChild(1).gameObject.SetActive(true);
		} else {
			resultPanelTrans.GetChild(0).GetChild(1).gameObject.SetActive(false);
		}

		if (newRecord.disregardedDice) {
			resultPanelTrans.GetChild(0).GetChild(2).gameObject.SetActive(true);
		} else {
			resultPanelTrans.GetChild(0).GetChild(2).gameObject.SetActive(false);
		}

		if (newRecord.unrolledDice) {
			resultPanelTrans.GetChild(0).GetChild(3).gameObject.SetActive(true);
		} else {
			resultPanelTrans.GetChild(0).GetChild(3).gameObject.SetActive(false);
		}

		resultPanelTrans.GetChild(1).GetComponent<TextMeshProUGUI>().text = newRecord.result;

		newRecord.uiTransform = resultPanelTrans;

		// The listener passes the panel itself, so ExpandContract can find the record by matching
		// uiTransform.
		resultPanelTrans.GetComponent<Button>().onClick.AddListener(() => {
			ExpandContract(newRecord.uiTransform);
		});

		forceUISpaceCalc = true;

		//cleanup for 'rolled since last record' in ActiveDie
		for (int i = 0; i < DieCounter.activeDice.Count; i++) {
			DieCounter.activeDice[i].rolledSinceLastRecord = false;
		}
	}

	//This is bad, but it forces the Rolled History to include all elements in its
	//size calculation, which it apparently can't do unless you toggle the spacing on off
	//and then on again...
	void LateUpdate() {
		if (forceUISpaceCalc) {
			forceUISpaceCalc = false;
			// Alternating between 5 and 5.001 means every forced pass actually changes the value.
			if (vertLayoutGroup.spacing == 5) {
				vertLayoutGroup.spacing = 5.001f;
			} else {
				vertLayoutGroup.spacing = 5f;
			}
		}
	}

	/// <summary>
	/// An empty child 2 means the panel is collapsed, so it expands; otherwise it collapses.
	/// </summary>
	public void ExpandContract(Transform expandingPanel) {
		//check to see if we can expand instead of contract
		if (expandingPanel.GetChild(2).childCount <= 0) {
			//expand
			//find ResultRecord that ties to this ui element
			int recordIndex = 0;
			// If no record owns the panel, recordIndex stays 0 and the newest record is shown.
			for (int i = 0; i < results.Count; i++) {
				if (results[i].uiTransform == expandingPanel) {
					recordIndex = i;
				}
			}

			//build expanded panel children
			for (int i = 0; i < results[recordIndex].diceResults.Count; i++) {
				Transform dieResultPanelTrans = GameObject.Instantiate(dieResultPanelPrefab).transform;
				dieResultPanelTrans.SetParent(expandingPanel.GetChild(2), false);

				// Dice with no icon sprite are queued on HotbarIconGen with their Image and die
				// asset, and the Image is tinted with the die colour.
				if (results[recordIndex].diceResults[i].dieSO.iconSprite != null) {
					dieResultPanelTrans.GetComponent<Image>().sprite = results[recordIndex].diceResults[i].dieSO.iconSprite;
					dieResultPanelTrans.GetComponent<Image>().color = Color.white;
				} else {
					HotbarIconGen.instance.iconsToRender.Add(dieResultPanelTrans.GetComponent<Image>());
					HotbarIconGen.instance.diceToRender.Add(results[recordIndex].diceResults[i].dieSO);
					dieResultPanelTrans.GetComponent<Image>().color = results[recordIndex].diceResults[i].dieSO.dieColor;
				}

				dieResultPanelTrans.GetChild(0).GetComponent<Text>().text = results[recordIndex].diceResults[i].label;
				dieResultPanelTrans.GetChild(0).GetComponent<Text>().color = results[recordIndex].diceResults[i].dieSO.faceValueColor;
				// Biased dice show their label in bold.
				if (results[recordIndex].diceResults[i].wasBiased) {
					dieResultPanelTrans.GetChild(0).GetComponent<Text>().fontStyle = FontStyle.Bold;
				}

				if (!results[recordIndex].diceResults[i].imageDisplay) {
					dieResultPanelTrans.GetChild(1).GetComponent<Text>().text = results[recordIndex].diceResults[i].result;
					dieResultPanelTrans.GetChild(1).GetComponent<Text>().color = results[recordIndex].diceResults[i].resultColor;
				} else {
					dieResultPanelTrans.GetChild(1).gameObject.SetActive(false);
					dieResultPanelTrans.GetChild(2).gameObject.SetActive(true);
					dieResultPanelTrans.GetChild(2).GetComponent<Image>().sprite = DieImages.GetSpriteByName(results[recordIndex].diceResults[i].result);
					dieResultPanelTrans.GetChild(2).GetComponent<Image>().color = results[recordIndex].diceResults[i].resultColor;
				}

				// Row children 3 to 7 are flag markers: pinned, disregarded, exploded or
				// sub-expression child, spun down, and not rolled. The not-rolled marker is hidden
				// for pinned dice.
				if (results[recordIndex].diceResults[i].wasPinned) {
					dieResultPanelTrans.GetChild(3).gameObject.SetActive(true);
				}
				if (results[recordIndex].diceResults[i].wasDisregarded) {
					dieResultPanelTrans.GetChild(4).gameObject.SetActive(true);
				}
				if (results[recordIndex].diceResults[i].wasExplodedChild) {
					dieResultPanelTrans.GetChild(5).gameObject.SetActive(true);
				}
				if (results[recordIndex].diceResults[i].wasSpundown) {
					dieResultPanelTrans.GetChild(6).gameObject.SetActive(true);
				}
				if (!results[recordIndex].diceResults[i].wasPinned && results[recordIndex].diceResults[i].wasNotRolled) {
					dieResultPanelTrans.GetChild(7).gameObject.SetActive(true);
				}
			}

			int lastSetIndex = -1;
			Transform userVarPanelTrans = null;

			for (int i = 0; i < results[recordIndex].userValueRecords.Count; i++) {
				// A new panel starts whenever setIndex differs from the previous record's. This
				// works because RecordRoll keeps each set's records together.
				if (lastSetIndex != results[recordIndex].userValueRecords[i].setIndex) {
					lastSetIndex = results[recordIndex].userValueRecords[i].setIndex;
					userVarPanelTrans = GameObject.Instantiate(userValuesPanelPrefab).transform;
					userVarPanelTrans.SetParent(expandingPanel, false);
					userVarPanelTrans.GetChild(0).GetComponent<Text>().text = results[recordIndex].userValueRecords[i].setName;
					userVarPanelTrans.GetChild(0).GetComponent<Text>().color = results[recordIndex].userValueRecords[i].valueColor;
				} else {
					// Each further value of the same set clones the panel's child 1 and writes
					// into that copy, which is now the last child; the first value writes into the
					// prefab's own last child. The copied child must therefore carry a
					// TextMeshProUGUI.
					Transform divider = GameObject.Instantiate(userVarPanelTrans.GetChild(1).gameObject).transform;
					divider.SetParent(userVarPanelTrans, false);
				}

				string valueString = results[recordIndex].userValueRecords[i].valueName + " = " + results[recordIndex].userValueRecords[i].valueValue;
				userVarPanelTrans.GetChild(userVarPanelTrans.childCount - 1).GetComponent<TextMeshProUGUI>().text = valueString;
			}

			forceUISpaceCalc = true;

		} else {
			//destroy all children under expandingPanel.GetChild(2), which should be the area where the expanded UI goes
			foreach (Transform t in expandingPanel.GetChild(2)) {
				GameObject.Destroy(t.gameObject);
			}
			
			forceUISpaceCalc = true;

			List<GameObject> userVarPanelObjects = new List<GameObject>();
			//delete user variable panels below
			for (int i = 3; i < expandingPanel.childCount; i++) {
				userVarPanelObjects.Add(expandingPanel.GetChild(i).gameObject);
			}
			for (int i = 0; i < userVarPanelObjects.Count; i++) {
				GameObject.Destroy(userVarPanelObjects[i]);
			}
		}
	}
}
