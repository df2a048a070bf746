/*
 * Adds a debug console command that grants every skin the player does not own yet by adding to
 * each skin product's quantity. When each grant's promise resolves, the command refreshes the shop
 * UI and logs the skin's name. The variable hooks are empty, so the command takes no inputs.
 */
using MobileConsole;
using RSG;

/// <summary>
/// ========== UNLOCK ALL CONSOLE COMMAND ==========
/// To unlock all skins.
/// </summary>
[ExecutableCommand(name: "Data/Unlock All")]
public class UnlockAllConsoleCommand : Command {
    #region Methods
    #region Command implementation
    public override void InitDefaultVariableValue() {}

    /// <summary>
    /// Called when variable values are loaded.
    /// </summary>
    public override void OnVariableValueLoaded() {
    }

    /// <summary>
    /// Called when a value changed for the command.
    /// </summary>
    public override void OnValueChanged(string varName) {
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    public override void Execute() {
        ShopManager shopManager = GameManager.Instance.shopManager;

        System.Collections.Generic.List<Skin> skins = shopManager.skins;
        foreach (Skin skin in skins) {
            // Owned skins are skipped so they are not granted a second time.
            if (skin.product.IsOwned) continue;
            // Kept in a local so the log line inside the later callback names this skin.
            string name = skin.product.Name;
            skin.product.AddQuantity(1).Then(count => {
                // The shop UI is refreshed once per granted skin, as each promise resolves, not
                // once after the loop.
                GameManager.Instance.shopManager.UpdateShopUI();
                Log.Debug("Unlocked skin: " + name);
            });
        }
    }
    #endregion
    #endregion
}
