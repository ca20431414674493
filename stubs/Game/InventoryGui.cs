// Stand-in for the game's InventoryGui inventory and crafting screen (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public class RecipeDataPair
    {
        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData item, GameObject interfaceElement, bool canCraft)
        {
            Recipe = recipe;
            ItemData = item;
            InterfaceElement = interfaceElement;
            CanCraft = canCraft;
        }

        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
        public GameObject InterfaceElement { get; }
        public bool CanCraft { get; }
    }

    public static InventoryGui instance;

    public RectTransform m_inventoryRoot;
    public RectTransform m_crafting;
    public Button m_tabCraft;
    public RectTransform m_recipeListRoot;
    public float m_recipeListSpace = 30f;
    public GameObject m_recipeElementPrefab;
    public TMP_Text m_itemCraftType;
    public TMP_Text m_recipeDecription;
    public Button m_craftButton;
    public float m_craftDuration = 2f;

    private bool m_visible;
    private bool m_craftTab = true;
    private float m_recipeListBaseSize;
    private readonly List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    private RecipeDataPair m_selectedRecipe;
    private Recipe m_craftRecipe;
    private ItemDrop.ItemData m_craftUpgradeItem;
    private float m_craftTimer = -1f;

    private void Awake()
    {
        instance = this;
        m_recipeListBaseSize = m_recipeListRoot != null ? m_recipeListRoot.rect.height : 0f;
        if (m_craftButton != null)
        {
            m_craftButton.onClick.AddListener(OnCraftPressed);
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (m_visible && player != null)
        {
            UpdateRecipe(player, Time.deltaTime);
        }
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        // The container and active group are ignored here; the game's InventoryGui also opens the
        // container's grid.
        m_visible = true;
        UpdateCraftingPanel(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        m_craftTimer = -1f;
    }

    public bool InCraftTab() => m_craftTab;

    public void OnTabCraftPressed()
    {
        m_craftTab = true;
        UpdateCraftingPanel(false);
    }

    public void OnTabUpgradePressed()
    {
        m_craftTab = false;
        UpdateCraftingPanel(false);
    }

    private void UpdateCraftingPanel(bool focusView = false)
    {
        var recipes = new List<Recipe>();
        if (ObjectDB.instance != null)
        {
            recipes.AddRange(ObjectDB.instance.m_recipes);
        }
        if (Player.m_localPlayer != null && Player.m_localPlayer.TryGetUniqueKeyValue("sortcraft", out string sort) && sort == "Name")
        {
            recipes.Sort((a, b) => string.Compare(RecipeName(a), RecipeName(b), System.StringComparison.CurrentCulture));
        }
        UpdateRecipeList(recipes);
    }

    private static string RecipeName(Recipe recipe) =>
        recipe != null && recipe.m_item != null ? Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name) : "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        foreach (RecipeDataPair pair in m_availableRecipes)
        {
            Destroy(pair.InterfaceElement);
        }
        m_availableRecipes.Clear();
        if (player == null)
        {
            return;
        }
        var items = new List<ItemDrop.ItemData>();
        foreach (Recipe recipe in recipes)
        {
            if (recipe == null || recipe.m_item == null)
            {
                continue;
            }
            if (InCraftTab())
            {
                AddRecipeToList(player, recipe, null, player.HaveRequirements(recipe, false, 1, 1));
                continue;
            }
            items.Clear();
            player.GetInventory().GetAllItems(recipe.m_item.m_itemData.m_shared.m_name, items);
            foreach (ItemDrop.ItemData item in items)
            {
                AddRecipeToList(player, recipe, item, player.HaveRequirements(recipe, false, item.m_quality + 1, 1));
            }
        }
        if (m_recipeListRoot != null)
        {
            m_recipeListRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace));
        }
    }

    private void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        GameObject element = m_recipeElementPrefab != null
            ? Instantiate(m_recipeElementPrefab, m_recipeListRoot)
            : new GameObject("RecipeElement", typeof(RectTransform));
        if (m_recipeElementPrefab == null && m_recipeListRoot != null)
        {
            element.transform.SetParent(m_recipeListRoot, false);
        }
        TMP_Text label = element.transform.Find("name")?.GetComponent<TMP_Text>();
        if (label != null)
        {
            label.text = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name);
        }
        var rect = element.transform as RectTransform;
        if (rect != null)
        {
            rect.anchoredPosition = new Vector2(0f, -m_availableRecipes.Count * m_recipeListSpace);
        }
        Button button = element.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(() => OnSelectedRecipe(element));
        }
        m_availableRecipes.Add(new RecipeDataPair(recipe, item, element, canCraft));
    }

    private void OnSelectedRecipe(GameObject element)
    {
        m_selectedRecipe = m_availableRecipes.Find(pair => pair.InterfaceElement == element);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipe(Player player, float dt)
    {
        if (m_selectedRecipe == null || m_selectedRecipe.Recipe == null)
        {
            return;
        }
        if (m_itemCraftType != null)
        {
            m_itemCraftType.text = m_selectedRecipe.ItemData != null ? "$inventory_upgradebutton" : "$inventory_craftbutton";
        }
        if (m_recipeDecription != null)
        {
            m_recipeDecription.text = Localization.instance.Localize(m_selectedRecipe.Recipe.m_item.m_itemData.m_shared.m_name);
        }
        if (m_craftTimer >= 0f)
        {
            m_craftTimer += dt;
            if (m_craftTimer >= m_craftDuration)
            {
                m_craftTimer = -1f;
                DoCrafting(player);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        if (player == null || m_selectedRecipe == null)
        {
            return;
        }
        if (player.GetInventory().GetEmptySlots() <= 0)
        {
            player.Message(MessageHud.MessageType.Center, "$inventory_full");
            return;
        }
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        m_craftTimer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoCrafting(Player player)
    {
        if (m_craftRecipe == null)
        {
            return;
        }
        int quality = m_craftUpgradeItem != null ? m_craftUpgradeItem.m_quality + 1 : 1;
        if (!player.NoCostCheat())
        {
            if (!player.HaveRequirements(m_craftRecipe, false, quality, 1))
            {
                return;
            }
            player.ConsumeResources(m_craftRecipe.m_resources, quality);
        }
        if (m_craftUpgradeItem != null)
        {
            player.UnequipItem(m_craftUpgradeItem, false);
            player.GetInventory().RemoveItem(m_craftUpgradeItem);
            player.GetInventory().AddItem(m_craftRecipe.m_item.gameObject.name, 1, quality, 0, player.GetPlayerID(), player.GetPlayerName(), new Vector2i(-1, -1), false, false, true);
        }
        else
        {
            ItemDrop.ItemData crafted = m_craftRecipe.m_item.m_itemData.Clone();
            crafted.m_quality = quality;
            crafted.m_stack = m_craftRecipe.m_amount;
            player.GetInventory().AddItem(crafted);
        }
        m_craftRecipe = null;
        m_craftUpgradeItem = null;
        UpdateCraftingPanel(false);
    }
}
