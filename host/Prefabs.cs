// The prefabs the game instantiates: registered under the resource paths it loads, or kept for the
// scene fields that hold them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Inspector;

public static class Prefabs
{
    public static GameObject Slerp, NotificationBanner, ShoeboxNotificationBanner, IAPBanner, GemItemBanner,
        LevelUpEffect, UpgradePanelItem, FriendFarmerPanelItem, CashUpgradeItem, Card;

    public static void Register()
    {
        Slerp = Done(Prefab("collectParticle", typeof(SlerpParticle)));
        NotificationBanner = Done(Prefab("NotificationBanner", typeof(NotificationItem)));
        ShoeboxNotificationBanner = Done(Prefab("ShoeboxNotificationBanner", typeof(NotificationItemShoebox)));
        IAPBanner = Done(Prefab("IAPBanner", typeof(IAPMenuItem), typeof(Button)));
        Wire(IAPBanner, IAPBanner.GetComponent<IAPMenuItem>(), "Buy");
        GemItemBanner = Done(Prefab("GemItemBanner", typeof(GemMenuItem), typeof(Button)));
        Wire(GemItemBanner, GemItemBanner.GetComponent<GemMenuItem>(), "Buy");
        LevelUpEffect = Done(Prefab("LevelUpEffect", typeof(LevelUpEffects)));
        CashUpgradeItem = Done(Prefab("CashUpgradeItem", typeof(CashUpgradeItemMgr), typeof(Button)));
        Wire(CashUpgradeItem, CashUpgradeItem.GetComponent<CashUpgradeItemMgr>(), "buy");
        UpgradePanelItem = Prefab("UpgradePanelItem");
        Obj("parent", UpgradePanelItem, typeof(UpgradeManager));
        Done(UpgradePanelItem);
        FriendFarmerPanelItem = Prefab("FriendFarmerPanelItem");
        Obj("parent", FriendFarmerPanelItem, typeof(FriendPanelItem));
        Done(FriendFarmerPanelItem);
        Card = Prefab("CardPrefab", typeof(RectTransform), typeof(CardManager));
        Set(Card.GetComponent<CardManager>(), "FgMask", Obj("fgMask", Card, typeof(RectTransform)));
        Done(Card);

        GameObject canvas = Prefab("loadingScreenCanvas");
        GameObject cloud = Obj("cloudParent", canvas, typeof(Animator), typeof(TransitionAnimator));
        cloud.GetComponent<Animator>().AddTransition("LoadingStart", "Base Layer.LoadingStart", "Started");
        cloud.GetComponent<Animator>().AddTransition("LoadingEnd", "Base Layer.LoadingEnd", "Finished");
        cloud.GetComponent<TransitionAnimator>().Container = canvas;
        Resource("loadingScreenCanvas", canvas);

        GameObject plot = Prefab("Plot", typeof(PlotManager));
        PlotManager pm = plot.GetComponent<PlotManager>();
        Obj("ingredientReadyIndicator", plot);
        Obj("lockedPlot", plot);
        GameObject slider = Obj("slider", plot, typeof(Slider), typeof(SliderUpdater));
        pm.m_slider = slider.GetComponent<Slider>();
        slider.GetComponent<SliderUpdater>().m_slider = pm.m_slider;
        slider.GetComponent<SliderUpdater>().fastFill = Obj("fastFill", slider, typeof(Image));
        pm.m_readyProfit = Obj("readyProfit", plot, typeof(Text), typeof(MoveAfterStart)).GetComponent<Text>();
        pm.m_lockedPrice = Obj("lockedPrice", plot, typeof(Text), typeof(MoveAfterStart)).GetComponent<Text>();
        pm.NotificationBanner = NotificationBanner;
        pm.m_collectParticles = Slerp;
        Resource("Plot", plot);
        pm.m_ingredient = null; // loaded from <Crop>IngredientBase

        foreach (string crop in Crops())
        {
            GameObject ingredient = Prefab(crop + "IngredientBase");
            Obj("parent", ingredient, typeof(Animator));
            Obj("background", ingredient);
            Resource(crop + "IngredientBase", ingredient);
            Resource("collectables/collect" + crop, Prefab("collect" + crop, typeof(SlerpParticle)));
            Ui("FarmMastery/CropImages/cropImage" + crop);
        }

        // The collection cards' art: UI objects (RectTransform), grids with their piece slots.
        foreach (CardLevel level in CardLevelExt.AllLevels)
        {
            Ui("FarmMastery/Backgrounds/background" + level);
            Ui("FarmMastery/Backgrounds/foreground" + level);
            Ui("FarmMastery/Pieces/pieceBg" + level);
            Ui("FarmMastery/Pieces/pieceFg" + level);
            Obj("mask", Obj("parent", Ui("FarmMastery/PieceFrames/puzzleFrame" + level), typeof(RectTransform)), typeof(RectTransform));
        }
        for (int n = 1; n <= 5; n++)
        {
            Ui("FarmMastery/Grids/puzzleGrid" + n + "x" + n);
            GameObject positions = Ui("FarmMastery/Grids/puzzleGrid" + n + "x" + n + "Positions");
            for (int k = 1; k <= n * n; k++) Obj("pos" + k, positions, typeof(RectTransform));
        }
        Obj("bonusAmount", Ui("FarmMastery/puzzleBonusBadge"), typeof(Text));
    }

    static GameObject Done(GameObject prefab)
    {
        Fill(prefab);
        return prefab;
    }

    static void Resource(string path, GameObject prefab)
    {
        Fill(prefab);
        EngineHost.RegisterResource(path, prefab);
    }

    static GameObject Ui(string path)
    {
        GameObject prefab = Prefab(path.Substring(path.LastIndexOf('/') + 1), typeof(RectTransform));
        EngineHost.RegisterResource(path, prefab);
        return prefab;
    }

    // The crop names: the first column of the crops table.
    static string[] Crops()
    {
        return Resources.Load<TextAsset>("Config/crops").text.Split('\n').Skip(1)
            .Select(l => l.Split('\t')[0].Trim()).Where(n => n.Length > 0).ToArray();
    }
}
