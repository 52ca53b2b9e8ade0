/*
 * Parses a Ruleset from a JSON text asset in Awake and hands it to GameMaster in Start, after
 * every Awake has run.
 */
using UnityEngine;

using Dalvodor.Siege.SharedDataDefinitions;

using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class MockRulesetProvider : MonoBehaviour, IRulesetProvider
	{
		public TextAsset mockRulesJson;
		public Ruleset ruleset;
		
		void Awake()
		{
			ruleset = JsonConvert.DeserializeObject<Ruleset>(mockRulesJson.text);
		}
		
		void Start()
		{
			GameMaster.instance.Ruleset = ruleset;
		}
		
		public Ruleset GetRules()
		{
			return ruleset;
		}
		
		/// <summary>
		/// Only the local field is replaced; the new rules are not passed on to GameMaster here.
		/// </summary>
		public void GotServerRules(Ruleset rules)
		{
			ruleset = rules;
		}
	}
}
