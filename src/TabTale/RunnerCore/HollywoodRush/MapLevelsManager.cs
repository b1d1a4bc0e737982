/*
 * Answers map layout queries from the level-state and map-config models: a level's stars, gate
 * spacing, stars per gate, and lookups between level numbers and names.
 */
using UnityEngine;
using TabTale.Services.ObjectModel;
using TabTale.Services.StateModel;

namespace TabTale.RunnerCore.HollywoodRush
{
	public class MapLevelsManager : GameView{
		[Inject] public LevelStateModel levelStateModel { get; set;}
		[Inject] public MapConfigModel mapConfigModel { get; set;}
	
	// Use this for initialization
	protected override void Start () {
		base.Start();
	}

	public int levelStars(string levelID){
		var levelPairStars = this.levelStateModel.GetLevelProgress (levelID,Objective.ProgressType.OBJECTIVE_STARS);
		if(levelPairStars == null)//we will crash if no level data
			return -1;
		
		return levelPairStars.value;
	}

	public int gateAfterEveryXLevels(){
			return this.mapConfigModel.gateAfterEveryXLevels;
		}
		
		public int starsRequiredForGate(int gateIndex){
			if(this.mapConfigModel.starsRequiredToUnlockEachGate == null) return -1;
			// Returns -1 when no per-gate list is configured; gateIndex must lie within that list.
			return this.mapConfigModel.starsRequiredToUnlockEachGate[gateIndex];
	}
	
		public string levelName(int levelIndex){
			// A missing list returns an empty string, while an index absent from the list returns
			// null; levelIndex returns -1 in both cases.
			if(mapConfigModel.levelStringNames == null) return string.Empty;
			foreach(Pair<int,string> pair  in mapConfigModel.levelStringNames){
				if(pair.First == levelIndex){
					return pair.Second;
				}
			}
			return null;
		}
		
		public int levelIndex(string levelName){
			if(mapConfigModel.levelStringNames == null) return -1;
			foreach(Pair<int,string> pair  in mapConfigModel.levelStringNames){
				if(pair.Second == levelName){
					return pair.First;
				}
			}
			return -1;
		}
	}
}
