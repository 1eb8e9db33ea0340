/*
 * Owns one instance of each GUI component and runs them as a group. Init must come first: it
 * creates every component and adds most of them to s_Components in a fixed order. LoadContent,
 * Update, Draw and IsMouseOverAnyComponent then walk that list from front to back. LoadContent
 * also initialises the shared window classes before any component loads. The getters hand out the
 * single instances so that other code can drive a particular component directly.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

public class GuiManager
{
    /// <summary>
    /// Each getter returns the instance created in Init, or null if Init has not run yet.
    /// </summary>
    public static PromptComponent GetPromptComponent()
    {
        return s_PromptComponent;
    }
    public static PlayerStatsComponent GetPlayerStatsComponent()
    {
        return s_PlayerStatsComponent;
    }
    public static AttackStatsComponent GetAttackStatsComponent()
    {
        return s_AttackStatsComponent;
    }
    public static ActionArrowComponent GetActionArrowComponent()
    {
        return s_ActionArrowComponent;
    }
    public static TurnDisplayComponent GetTurnDisplayComponent()
    {
        return s_TurnDisplayComponent;
    }
    public static DialogueComponent GetDialogueComponent()
    {
        return s_DialogueComponent;
    }
    public static ChoiceComponent GetChoiceComponent()
    {
        return s_ChoiceComponent;
    }
    public static PurchaseComponent GetPurchaseComponent()
    {
        return s_PurchaseComponent;
    }
    public static ConfirmComponent GetConfirmComponent()
    {
        return s_ConfirmComponent;
    }
    public static Gui3DComponent GetGui3DComponent()
    {
        return s_Gui3DComponent;
    }
    public static PauseMenuComponent GetPauseComponent()
    {
        return s_PauseMenuComponent;
    }
    public static ObjectivesResultsMenuComponent GetObjectivesResultsComponent()
    {
        return s_ObjectivesResultsComponent;
    }
    public static CombatInfoComponent GetCombatInfoComponent()
    {
        return s_CombatInfoComponent;
    }
    public static HighscoresComponent GetHighscoresComponent()
    {
        return s_HighscoresComponent;
    }
    public static PurchaseHintComponent GetPurchaseHintComponent()
    {
        return s_PurchaseHintComponent;
    }
    public static MouseComponent GetMouseComponent()
    {
        return s_MouseComponent;
    }

    public static void Init()
    {
        s_Components = new List<GuiComponent>();

        s_PlayerStatsComponent = new PlayerStatsComponent();
        s_AttackStatsComponent = new AttackStatsComponent();
        s_ActionArrowComponent = new ActionArrowComponent();
        s_TurnDisplayComponent = new TurnDisplayComponent();
        s_DialogueComponent = new DialogueComponent();
        s_ChoiceComponent = new ChoiceComponent();
        s_PurchaseComponent = new PurchaseComponent();
        s_ConfirmComponent = new ConfirmComponent();
        s_Gui3DComponent = new Gui3DComponent();
        s_PauseMenuComponent = new PauseMenuComponent();
        s_ObjectivesResultsComponent = new ObjectivesResultsMenuComponent();
        s_CombatInfoComponent = new CombatInfoComponent();
        s_HighscoresComponent = new HighscoresComponent();
        s_PromptComponent = new PromptComponent();
        s_PurchaseHintComponent = new PurchaseHintComponent();
        // The mouse component is created and can be reached through GetMouseComponent. It is not
        // added to s_Components below, so the loops here do not load, update, draw or hit-test it.
        s_MouseComponent = new MouseComponent();

        // The order of these adds sets the order every loop visits the components, so a component
        // added later is updated and drawn after the ones added before it.
        s_Components.Add(s_PlayerStatsComponent);
        s_Components.Add(s_AttackStatsComponent);
        s_Components.Add(s_ActionArrowComponent);
        s_Components.Add(s_TurnDisplayComponent);
        s_Components.Add(s_DialogueComponent);
        s_Components.Add(s_ChoiceComponent);
        s_Components.Add(s_PurchaseComponent);
        s_Components.Add(s_ConfirmComponent);
        s_Components.Add(s_Gui3DComponent);
        s_Components.Add(s_PauseMenuComponent);
        s_Components.Add(s_ObjectivesResultsComponent);
        s_Components.Add(s_CombatInfoComponent);
        s_Components.Add(s_HighscoresComponent);
        s_Components.Add(s_PromptComponent);
        s_Components.Add(s_PurchaseHintComponent);
    }
    
    public static void LoadContent(ContentManager content)
    {
        // The shared window classes are initialised before the loop, so any component that uses
        // them in its own LoadContent finds them ready.
        GuiWindow.Init(content);
        GuiCurvedWindow.Init(content);

        foreach (GuiComponent lComp in s_Components)
        {
            lComp.LoadContent(content);
        }
    }

    public static void Update()
    {
        // The profiler section brackets the whole loop, so its time covers every listed
        // component's Update.
        Profiler.Start("GuiManagerUpdate");
        foreach (GuiComponent lComp in s_Components)
        {
            lComp.Update();
        }
        Profiler.End();
    }

    public static void Draw()
    {
        foreach (GuiComponent lComp in s_Components)
        {
            lComp.Draw();
        }
    }

    public static bool IsMouseOverAnyComponent()
    {
        foreach (GuiComponent lComp in s_Components)
        {
            // The loop stops at the first component that reports the mouse over it. The method
            // returns false only when none do, including when the list is empty.
            if ( lComp.IsMouseOver() == true )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The private constructor keeps the class static-only.
    /// </summary>
    private GuiManager()
    {

    }

    private static List<GuiComponent> s_Components;
    private static PromptComponent s_PromptComponent;
    private static PlayerStatsComponent s_PlayerStatsComponent;
    private static AttackStatsComponent s_AttackStatsComponent;
    private static ActionArrowComponent s_ActionArrowComponent;
    private static TurnDisplayComponent s_TurnDisplayComponent;
    private static DialogueComponent s_DialogueComponent;
    private static ChoiceComponent s_ChoiceComponent;
    private static PurchaseComponent s_PurchaseComponent;
    private static ConfirmComponent s_ConfirmComponent;
    private static Gui3DComponent s_Gui3DComponent;
    private static PauseMenuComponent s_PauseMenuComponent;
    private static ObjectivesResultsMenuComponent s_ObjectivesResultsComponent;
    private static CombatInfoComponent s_CombatInfoComponent;
    private static HighscoresComponent s_HighscoresComponent;
    private static PurchaseHintComponent s_PurchaseHintComponent;
    private static MouseComponent s_MouseComponent;
}
