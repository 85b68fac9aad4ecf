/*
 * Turns a track's note-on events into a list of PlayerState steps. Notes are grouped by time, one
 * note per time is kept, and notes that fall too close to the previously accepted note are
 * dropped. The longest resulting time list then gets a random direction per note. Each note after
 * the first also gets a NORMAL state, and leading and trailing NORMAL states are removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MidiCS;
using MidiCS.Events;
using UnityEngine;

public class MidiUtils
{
	public static float jumpDistance = 3;
	
	/// <summary>
	/// Seconds are 60/bpm per quarter note times the number of quarter notes, e.g. bpm 120,
	/// ticksPerQn 480, ticks 960 gives 0.5 * 2 = 1 second.
	/// </summary>
	public static double ticksToSeconds(float ticks, double bpm, double ticksPerQn, int grid = 4)
	{
		var secondsPerGrid = 60 / (bpm * grid);
		var seconds = 60 / bpm * (ticks / ticksPerQn);
		return seconds;
	}
	
	public static List<PlayerState> midiToStepsCode(MidiTrack midi, float playerSpeed, int grid)
	{
		int specialNoteKey = 76;
		
		Debug.Log("all notes: " + midi.Messages.Count(x => x is NoteOnEvent));
		// Keeps one note per AtTime, preferring the specialNoteKey note over the first in the
		// group; the dictionary is read again by time when marking small steps.
		var usingNotes = midi.Messages.Where(x => x is NoteOnEvent)
			.Select(x => x as NoteOnEvent)
			.GroupBy(x => x.AtTime, (name, notes) => {
				var note = notes.FirstOrDefault(nn => nn.Key == specialNoteKey);
				if (note == null) {
					note = notes.FirstOrDefault();
				}
				return new { name, note };
			})
			.ToDictionary(x => x.name, x => x.note);
		Debug.Log("count special note: " + midi.Messages.Count(x => x is NoteOnEvent && (x as NoteOnEvent).Key == specialNoteKey));
		
		var stageSteps = new List<PlayerState>();
		var rnd = new System.Random();
		// Minimum gap between accepted notes, e.g. playerSpeed 5 gives 1/300, about 0.0033
		// seconds.
		float secondsPerNote = 1f / (60f * playerSpeed);
		var stepNotesList = new List<List<double>> { new List<double>(), new List<double>(), new List<double>() };
		var preNotes = new double[] { -1, -1, -1 };
		var minNoteFailed = 0;
		var minStep = 100d;
		
		foreach (var x in usingNotes.Keys)
		{
			for (int i = 0; i < grid; i++)
			{
				// preNotes starts at -1, so until a list has an entry, step is the note time plus
				// one.
				if (stepNotesList[i].Count > 0)
				{
					preNotes[i] = stepNotesList[i][stepNotesList[i].Count-1];
				}
				var step = usingNotes[x].AtTime - preNotes[i];
				if (Mathf.Abs((float)step) > secondsPerNote)
				{
					if (step < minStep)
					{
						minStep = step;
					}
					if (step < secondsPerNote * 1.5f)
					{
						minNoteFailed++;	
					}
					stepNotesList[i].Add(usingNotes[x].AtTime);
				}
				else
				{
					Debug.LogError("Note: " + stepNotesList[i].Count + " - " + usingNotes[x].AtTime.ToString("#0.000") + " - " + step.ToString("#0.000"));
				}
			}
		}
			
		// The first list with the highest count wins; adding a point two seconds after its last
		// time assumes at least one note was accepted.
		var stepNotes = stepNotesList.FirstOrDefault(sn => sn.Count == stepNotesList.Max(snn => snn.Count)).ToList();
		stepNotes.Add(stepNotes[stepNotes.Count-1] + 2);
		
		Debug.Log("[Stage "+GameUIManager.curStage.numb.ToString("#00") + "] minStep: " + minStep.ToString("#0.000") + " - secondsPerNote: " + secondsPerNote.ToString("#0.000") + " - playerSpeed: " + playerSpeed.ToString("#0.000") + " - stepNotes: " + stepNotes.Count + " - " + GameUIManager.curTrack.name);
		var rngCount = 0;
		var rngCurEndCount = rnd.Next(3, 8);
		var isSmall = false;
		for (int i = 0; i < stepNotes.Count; i++)
		{
			// The last note gets a far-off next time so the gap test below never removes its
			// direction.
			var nextAtTime = (i+1 >= stepNotes.Count) ? 10000d : stepNotes[i+1];
			// Only states with mapType 2 or above count as directions; before any exist, UP is
			// treated as the previous one.
			var ss = stageSteps.LastOrDefault(c => (int)c.mapType >= 2);
			var ss0Type = (ss == null) ? MapType.UP : ss.mapType;
			
			if (i < stepNotes.Count-1 && usingNotes[stepNotes[i]].Key == specialNoteKey && !isSmall) {
				isSmall = rnd.Next(0, 100) < 99;
			}
			
			var rngs = new List<MapType> {
				MapType.UP, 
				MapType.LEFTUP, 
				MapType.RIGHTUP
			};
		
			if (ss0Type == MapType.UP)
			{
				rngs.Remove(MapType.DOWN);
			}
			else if (ss0Type == MapType.LEFT || ss0Type == MapType.LEFTUP)
			{
				rngs.Remove(MapType.RIGHT);
				rngs.Remove(MapType.RIGHTUP);
			}
			else if (ss0Type == MapType.RIGHT || ss0Type == MapType.RIGHTUP)
			{
				rngs.Remove(MapType.LEFT);
				rngs.Remove(MapType.LEFTUP);
			}
			
			// Repeating the previous direction is removed when there is no earlier direction or
			// the gap to the next note is too short, e.g. jumpDistance 3 and playerSpeed 5 give
			// 4/300, about 0.013 seconds.
			if (ss == null || nextAtTime - stepNotes[i] <= (MidiUtils.jumpDistance + 1f) / (playerSpeed * 60f)) {
				rngs.Remove(ss0Type);
			}
			
			MapType rng = rngs[rnd.Next(0, rngs.Count)];
			// Once enough changes have happened, the previous direction is forced if it is still
			// allowed.
			if (rngCount >= rngCurEndCount && rngs.Contains(ss0Type))
			{
				rng = ss0Type;
			}
			
			if (i != 0)
			{
				stageSteps.Add(new PlayerState() { 
					mapType = MapType.NORMAL, 
					atTime = (float)stepNotes[i],
					isSmall = isSmall,
				});
				isSmall = false;
			}
			
			// Repeating a direction restarts the count with a new random limit from 0 to 12.
			if (rng == ss0Type)
			{
				rngCount = 0;
				rngCurEndCount = rnd.Next(0, 13);
			}
			else
			{
				rngCount++;
			}
				
			// The first step always gets START; isJump marks a repeated direction.
			stageSteps.Add(new PlayerState() { 
				mapType = (i==0) ? MapType.START : rng, 
				atTime = (float)stepNotes[i],
				isJump = (rng == ss0Type),
				isSmall = isSmall,
			});
		}
		
		// remove0s ends as the index of the last NORMAL state before the first direction within
		// the first ten states, and that many states are removed from the front.
		var remove0s = 0;
		for (int i = 0; i < 10; i++)
		{
			if ((int)stageSteps[i].mapType >= 2)
			{
				break;
			}
			else if (stageSteps[i].mapType == MapType.NORMAL)
			{
				remove0s = i;
			}
		}
		
		for (int i = 0; i < remove0s; i++)
		{
			stageSteps.RemoveAt(0);
		}
		
		// Trailing NORMAL states are stripped; the loop stops before index 0, so the first state
		// always stays.
		for (int i = stageSteps.Count-1; i > 0; i--)
		{
			if (stageSteps[i].mapType == MapType.NORMAL)
			{
				stageSteps.RemoveAt(stageSteps.Count-1);
			}
			else
			{
				break;
			}
		}
		
		return stageSteps;
	}
}
