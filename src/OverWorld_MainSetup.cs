/*
 * Handles the Exit and Cancel inputs for the overworld's system menus. Each input acts once per
 * press, through a flag that is cleared only when the axis returns to zero. Exit works while the
 * inventory and tips are closed. Cancel works only while some system menu is open and none is
 * animating. Both call OnExitAction. It closes Options or Help first; outside title scenes it
 * otherwise toggles the system menu, and in title scenes it can also close the reset menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OverWorld_MainSetup : MonoBehaviour {
   /// <summary>
   /// Static, so the pressed state is shared by every instance and carries across scene loads.
   /// </summary>
   public static bool ExitPressed = false;
   
   public bool CancelPressed;
   private InventoryController Inventory;

   // System menus
   public SystemMenuController SystemMenu;
   public SystemMenuController OptionsMenu;
   public SystemMenuController HelpMenu;
   public SystemMenuController ResetMenu;
   
   void Awake() {
      // Static menu and dialogue flags are cleared on load so that stale values cannot block input
      // in this scene.
      MainSetup.AnySystemMenuAnimating = false; // fix because exit menu close check
      MainSetup.AnySystemMenuOpened = false;
      DialogueController.Running = false;
   }

   void Start() {
      GameObject inventory = GameObject.FindWithTag("inventory");
      if(inventory != null) {
         Inventory = inventory.GetComponent<InventoryController>();
      }
   }
   
   void OnExitAction() {
      CursorController.CustomCursorEnabled = false;
      // Scenes whose name does not contain "Title" can open the system menu; title scenes only
      // close whichever menu is already open.
      if(!SceneManager.GetActiveScene().name.Contains("Title")) {
         if(OptionsMenu.Opened) {
            OptionsMenu.Toggle();
         } else if(HelpMenu.Opened) {
            HelpMenu.Toggle();
         } else {
            SystemMenu.Toggle();
         }
      } else {
         if(OptionsMenu.Opened) {
            OptionsMenu.Toggle();
         } else if(HelpMenu.Opened) {
            HelpMenu.Toggle();
         } else if(ResetMenu.Opened) {
            ResetMenu.Toggle();
         }
      }
   }

   void Update() {
      // All menu input is ignored while the Steam overlay is active.
      if(LevelManager.SteamOverlayActivated) {
         return;
      }
      
      // System menu
      if(Inventory == null || !Inventory.Opened) {
         if(!MainSetup.TipsOpened) {
            float exitVal = Input.GetAxis ("Exit");
            if (exitVal != 0f && !ExitPressed) {
               OnExitAction();
               ExitPressed = true;
            } else if (exitVal == 0f && ExitPressed) { 
               ExitPressed = false;
            }
         }
      }
      
      // Kill menu
      if(MainSetup.AnySystemMenuOpened && !MainSetup.AnySystemMenuAnimating) {
         float cancelVal = Input.GetAxis ("Cancel");
         if (cancelVal != 0f && !CancelPressed) {
            OnExitAction();
            CancelPressed = true;
         } else if (cancelVal == 0f && CancelPressed) { 
            CancelPressed = false;
         }
      }
   }
}
