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
			string data = mockRulesJson.text;
			ruleset = JsonConvert.DeserializeObject<Ruleset>(data);
		}
		
		void Start()
		{
			GameMaster.instance.Ruleset = ruleset;
		}
		
		public Ruleset GetRules()
		{
			return ruleset;
		}
		
		public void GotServerRules(Ruleset rules)
		{
			ruleset = rules;
		}
	}
}
