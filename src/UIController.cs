/*
 * Shows each player's hero name, index and damage percentage in hpTexts, indexed by player index.
 * RegisterForHealtChanges hooks every player that has a controller to OnPossess and handles an
 * already possessed character at once. Each possession rehooks the damage event and writes the
 * first text, and each damage change rewrites it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIController : Singleton<UIController> {
    public Text[] hpTexts;

    public void RegisterForHealtChanges(Player[] players) {
        foreach (Player item in players) {
            if (item.controller) {
                item.controller.OnPossess += controller_OnPossess;
                if (item.controller.Character) controller_OnPossess(item.controller, item.controller.Character);
            }
        }
    }

    private void controller_OnPossess(BrawlerCharacterController bcc, BrawlerCharacter character) {
        Player p = bcc.Player;
        // Removing before adding keeps a single subscription when the same controller possesses
        // several times.
        bcc.OnDamageChanged -= character_OnHealthChanged;
        bcc.OnDamageChanged += character_OnHealthChanged;
        // Update the initial values of the characters
        hpTexts[(int)p.index].text = Localization.Get(p.PlayerSetup.Hero.displayName) + "P" + (int)p.index + "\n " + bcc.Damage + " %";
        hpTexts[(int)p.index].gameObject.SetActive(true);
    }
    private void character_OnHealthChanged(DamageReceiver dr, int lifePoints) {
        BrawlerCharacterController brawlerCharacterController = dr as BrawlerCharacterController;
        if (brawlerCharacterController) {
            Player p = brawlerCharacterController.Player;
            hpTexts[(int)p.index].text = Localization.Get(p.PlayerSetup.Hero.displayName) + "P" + (int)p.index + "\n " + p.controller.Damage + " %";
        } else
            Debug.LogError(dr + " is not a character!", dr);

    }
}
