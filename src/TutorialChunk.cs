using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

//Steps inside the chunk.
public class TutorialStep {

	//If to dim the screen or not
	public bool dimScreen;
	public enum RequirementComparison{
		Equals,
		GreaterThan,
		Invalid
	};
	/// <summary>
	/// Invalid stays the default until a step names a character.
	/// </summary>
	public TutorialManager.Character character = TutorialManager.Character.Invalid;
	public string text = String.Empty;
	public string pointer = String.Empty;

	//what button or type of phrase to display inside the pointer button.
	public string clickToAdvance = String.Empty;
	public string flagName = String.Empty;
	public bool flagValue;
	public AnalyticsManager.TutorialSteps funnelStep;
}

//The parent of the TutorialStep.
public class TutorialChunk {
	/// <summary>
	/// Strings default to empty rather than null, so they can be compared without a null check.
	/// </summary>
	public string id = String.Empty;
	public string trigger = String.Empty;
	public bool online;
	/// <summary>
	/// These three requirement lists are separate fields on the chunk; nothing here ties their
	/// lengths together.
	/// </summary>
	public List<string> requirementId = new List<string> ();
	public List<string> requirementValue = new List<string> ();
	public List<TutorialStep.RequirementComparison> requirementComparison = new List<TutorialStep.RequirementComparison>();
	public List<TutorialStep> steps = new List<TutorialStep> ();
}
