/// <summary>
/// Groups static setup routines that fill shared singletons: one maps four block colors to pets for
/// scoring, one builds the map controller with its stage windows and fly-effect managers, and one
/// registers the in-app purchase catalogue. The routines share no state in this class and can be
/// called in any order relative to each other.
/// </summary>
public class Initor {
    public Initor() {
    }

    /// <summary>
    /// Each of the four calls pairs one block color with a different pet, so only these four colors
    /// get a mapping.
    /// </summary>
    public static void InitPetScoreColor() {
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Red, PetEnum.Pet_Anole1);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Yellow, PetEnum.Pet_Anole2);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.White, PetEnum.Pet_Anole3);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Blue, PetEnum.Pet_Anole4);
    }

    public static void CheckMapInit() {
        // The null check means only the first call builds anything; later calls return at once
        // while MapController.Instance is set.
        if (MapController.Instance == null) {
            // Constructing the controller must set MapController.Instance, since the next lines
            // call through it without checking it again.
            new BirzzleMapController();
            MapController.Instance.Init();
            MapController.Instance.ShowMapObj();
            // The returned windows are discarded; these calls are made only for their effect on
            // the window manager.
            UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            FlyEffectManager.CheckInit();
            GameFlyEffect.CheckInit();
        }
    }

    public static void InitPayment() {
        GGManager.Log("初始化内购");
        var payment = PaymentManager.GetInstance();
        // The catalogue as a whole is set to Unity IAP here, while every item below passes
        // PurchaseMethod.None as its own method.
        payment.PayingMethod = PurchaseMethod.Unity_IAP;
        // Item ids are neither contiguous nor sorted, so callers must look items up by id rather
        // than by position; in every row the float price matches the text label, and the sixth
        // argument is nonzero for only five items.
        payment.AddPaymentItem(0, "新手礼包", "net.landetro.birdmatch.starterpack", "￥0.99", 0.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1, "100金币", "net.landetro.birdmatch.coin1", "￥0.99", 0.99f, 100, PurchaseMethod.None);
        payment.AddPaymentItem(14, "700金币", "net.landetro.birdmatch.coin2", "￥4.99", 4.99f, 700, PurchaseMethod.None);
        payment.AddPaymentItem(4, "3000金币", "net.landetro.birdmatch.coin3", "￥19.99", 19.99f, 3000, PurchaseMethod.None);
        payment.AddPaymentItem(5, "18000金币", "net.landetro.birdmatch.coin10", "￥99.99", 99.99f, 18000, PurchaseMethod.None);
        payment.AddPaymentItem(6, "400金币", "net.landetro.birdmatch.coin20", "￥2.99", 2.99f, 400, PurchaseMethod.None);
        payment.AddPaymentItem(7, "续步1", "net.landetro.birdmatch.buystep", "￥0.99", 0.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(9, "满心", "net.landetro.birdmatch.fullheart", "￥0.99", 0.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(21, "续步2", "bpxn.xb.10", "￥1.99", 1.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(22, "续步3", "bpxn.xb.15", "￥2.99", 2.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(23, "续步4", "bpxn.xb.30", "￥3.99", 3.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(20, "步数炸弹", "net.landetro.birdmatch.buystepbomb", "￥0.99", 0.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1028, "超值礼包", "net.landetro.birdmatch.super_valuable", "￥0.99", 0.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1029, "限时礼包", "net.landetro.birdmatch.limited_valuable", "￥4.99", 4.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1030, "限时刚需礼包", "net.landetro.birdmatch.limited_need", "￥14.99", 14.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1031, "限时福利礼包", "net.landetro.birdmatch.limited_fans", "￥29.99", 29.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1032, "限时奢侈礼包", "net.landetro.birdmatch.limited_luxury", "￥49.99", 49.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(25, "vip", "net.landetro.birdmatch.vip", "￥29.99", 29.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1014, "特惠礼包", "net.landetro.birdmatch.economy_pack", "￥4.99", 4.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1015, "心动礼包", "net.landetro.birdmatch.heart_pack", "￥9.99", 9.99f, 0, PurchaseMethod.None);
        payment.AddPaymentItem(1016, "等级礼包", "net.landetro.birdmatch.level_pack", "￥29.99", 29.99f, 0, PurchaseMethod.None);
    }
}
