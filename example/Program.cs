// The host's part, as Unity's first scene does it: it starts the game server and battle relay
// stand-ins on this machine, creates the menu scene's objects and the game's root object pointed
// at them, drives frames until the login chain is done (or a set number of frames has passed) and
// prints what the player sees.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.Server;
using UnityEngine;

const int Port = 5080;
const int RelayPort = 5081;
const int MaxFrames = 1800;

var server = new GameServer(Path.Combine(AppContext.BaseDirectory, "data"));
server.Start(Port);
var relay = new BattleRelay(server);
relay.Start(RelayPort);

// The menu scene's objects that the game reaches only through their instance, each on its own object.
foreach (var type in new[] { typeof(AudioManager), typeof(SpriteManager), typeof(SocialManager), typeof(AssociateDeviceUI), typeof(InfoPopupUI), typeof(NotEnoughGemsPopup), typeof(PurchaseCoinsForGemsPopup), typeof(TutorialUI), typeof(LeaderboardUI) })
{
	new GameObject(type.Name).AddComponent(type);
}

var root = new GameObject("GameMaster");
root.SetActive(false);
var api = root.AddComponent<WebServiceAPI>();
api.useLocalServer = true;
api.localServerPort = Port;
api.localRelayPort = RelayPort;
root.AddComponent<PlayerModelCoordinator>();
root.AddComponent<GameMaster>();
root.SetActive(true);

var game = GameMaster.instance;
for (int frame = 0; frame < MaxFrames && (game.pmc.player == null || game.MetaRuleset == null); frame++)
{
	EngineLoop.Run(1, 1f / 30f);
	Thread.Sleep(5);
}

var player = game.pmc.player;
if (player == null || game.MetaRuleset == null)
{
	Console.WriteLine("Not logged in after " + MaxFrames + " frames.");
	server.Stop();
	relay.Stop();
	return 1;
}
var deck = player.Decks[player.CurrentDeck];
string CardNames(int[] cards) => string.Join(", ", cards.Select(id => I2.Loc.ScriptLocalization.Get(id + "_Name")));
Console.WriteLine("Player: " + player.DisplayName);
Console.WriteLine("Level: " + player.DisplayLevel());
Console.WriteLine("Gold: " + player.PlayerProgress.Gold + "  Gems: " + player.PlayerProgress.Gems);
Console.WriteLine("Deck " + (player.CurrentDeck + 1) + " troops: " + CardNames(deck.TroopCards));
Console.WriteLine("Deck " + (player.CurrentDeck + 1) + " spells: " + CardNames(deck.SpellCards));
server.Stop();
relay.Stop();
return 0;
