/*
 * Runs the store popup, which has three tabs: gift bags, items priced in coins, and coin packs
 * sold through real payment methods. OnCreate finds the tab and board transforms and wires the
 * buttons. It then calls LoadConfig, which reads payment types and items from config, clones one
 * coin panel per type with one row per item, and drops the rows and types PaymentManager cannot
 * serve; after that InitCoinTypes builds the type selector and fills each panel's rows. ShowTab
 * only records a tab, which OnShow applies, and SetTab swaps boards and rebuilds the gift or item
 * board. Gift rows call BuyGiftBag, which spends coins or hands off to PaymentManager, and both
 * routes finish in ProcessBuyGiftBag. Panels, selector rows and m_curSelectedPayType all rely on
 * m_paymentTypes keeping the order it has after pruning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;


    public class UIStore : UIWindow
    {
        /// <summary>
        /// Time of the last PaymentManager.Reconnect call in OnUpdate; it starts at 0, so the first
        /// retry comes once the startup clock passes 15 seconds.
        /// </summary>
        private float m_lastConnectTime;
        /// <summary>
        /// Store items kept by OnCreate: those with IsStore set and a positive StoreOrder, sorted
        /// by StoreOrder ascending.
        /// </summary>
        private List<GameItem> m_storeItems;
        
        /// <summary>
        /// Gift bag set by BuyGiftBag and read later by ProcessBuyGiftBag, which may run from a
        /// payment callback; a second BuyGiftBag call before that callback replaces it.
        /// </summary>
        private GiftBag m_curBuyingGiftBag;
        /// <summary>
        /// Optional action that ProcessBuyGiftBag runs after its reward popup or success message
        /// closes; it is replaced on every BuyGiftBag call, including with null.
        /// </summary>
        private Action m_buyGiftCallback;
        private UIScrollView m_giftScorllView;
        private UIPanel m_coinPanel;
        private UIPanel m_payTypePanel;
        private Transform m_coinItemTrans;

        /// <summary>
        /// Types from the PaymentTypes config; after LoadConfig it holds only types that have at
        /// least one usable item row, and its indices drive the selector and the selected panel.
        /// </summary>
        public List<PaymentConfigType> m_paymentTypes = new List<PaymentConfigType>();
        public List<PaymentConfigItem> m_paymentItems = new List<PaymentConfigItem>();
        /// <summary>
        /// Item list for ZalreRelSms types, which is filled only for Chinese; every other type
        /// reads m_paymentItems, so those types all share one list.
        /// </summary>
        public List<PaymentConfigItem> m_paymentTpItems = new List<PaymentConfigItem>();

        /// <summary>
        /// GIFT, ITEM and COIN match indices 0 to 2 of m_tabs and m_boards; NONE means no tab is
        /// selected.
        /// </summary>
        public enum StoreTab { GIFT, ITEM, COIN, NONE }
        /// <summary>
        /// Starts as NONE, so the first SetTab call never takes the early return.
        /// </summary>
        private StoreTab m_curTabType = StoreTab.NONE;
        /// <summary>
        /// Tab requested through ShowTab, applied and cleared by the next OnShow.
        /// </summary>
        private StoreTab m_toShowTab = StoreTab.NONE;
        
        private Transform[] m_tabs = new Transform[3];
        private Transform[] m_boards = new Transform[3];
        private Transform m_giftItem;
        private List<Transform> m_items = new List<Transform>();
        /// <summary>
        /// Pool of cloned gift rows; RefreshGiftBag reuses rows across refreshes and only adds rows
        /// when more bags are on sale.
        /// </summary>
        private List<GiftBagTrans> m_giftbagTrans = new List<GiftBagTrans>();
        
        /// <summary>
        /// Index into m_paymentTypes and m_payTypeTrans of the payment type whose panel is shown;
        /// it starts at the first type.
        /// </summary>
        private int m_curSelectedPayType = 0;
        /// <summary>
        /// Holds every cloned coin panel, including those of types pruned later, so its indices
        /// need not match m_paymentTypes.
        /// </summary>
        private List<UIPanel> m_coinPanels = new List<UIPanel>();
        /// <summary>
        /// Selector rows, one per type; it stays empty when there is exactly one type.
        /// </summary>
        private List<Transform> m_payTypeTrans = new List<Transform>();
        private float m_showTime = 0;
        /// <summary>
        /// Keeps the no-payment message in OnUpdate from repeating; SetTab and OnHide reset it.
        /// </summary>
        private bool m_noCoinPaymentShown = false;

        public override void OnCreate()
        {
            base.OnCreate();
            // The item list is built once here; RefreshItems later only lays it out.
            m_storeItems = CapsConfig.GameItems.Where(p => p.IsStore && p.StoreOrder > 0).OrderBy(p => p.StoreOrder).ToList();
            m_tabs[0] = GetChildComponent<Transform>("GiftTab");
            m_tabs[1] = GetChildComponent<Transform>("ItemTab");
            m_tabs[2] = GetChildComponent<Transform>("CoinTab");
            m_boards[0] = GetChildComponent<Transform>("GiftBoard");
            m_boards[1] = GetChildComponent<Transform>("ItemBoard");
            m_boards[2] = GetChildComponent<Transform>("CoinBoard");

            m_giftScorllView = m_boards[0].GetComponent<UIScrollView>();
            m_giftItem = m_boards[0].FindChild("GiftItem");
            // The gift row template stays hidden, and each GiftBagTrans makes and activates its
            // own clone.
            m_giftItem.gameObject.SetActive(false);
            
            m_coinItemTrans = m_boards[2].FindChild("CoinItemTrans");
            m_coinPanel = m_coinItemTrans.FindChild<UIPanel>("CoinPanel");
            m_payTypePanel = m_boards[2].FindChild<UIPanel>("TypePanel");
            
            AddChildComponentMouseClick("GiftTabBtn", () =>
            {
                SetTab(UIStore.StoreTab.GIFT);
                LocalUser.Current.ChangePayScore(PayScores.ClickGiftInStore);
            });
            AddChildComponentMouseClick("ItemTabBtn", () =>
            {
                SetTab(UIStore.StoreTab.ITEM);
            });
            AddChildComponentMouseClick("CoinTabBtn", () =>
            {
                SetTab(UIStore.StoreTab.COIN);
            });

            AddChildComponentMouseClick("GiftBadADBtn", () =>
            {
                SetTab(UIStore.StoreTab.GIFT);
                LocalUser.Current.ChangePayScore(PayScores.ClickGiftInStore);
            });

            AddChildComponentMouseClick("CloseBtn", () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            });

            // The first item cell is the template at index 0, and RefreshItems clones it and
            // positions every cell relative to it.
            Transform firstItem = mUIObject.transform.FindChild("Body/ItemBoard/Panel/Item");
            m_items.Add(firstItem);

            // LoadConfig must come first because InitCoinTypes reads the pruned m_paymentTypes and
            // the panel set on each type.
            LoadConfig();
            InitCoinTypes();
        }

        /// <summary>
        /// LoadConfigFile calls the lambda once per row with its columns. Columns 0 to 5 are
        /// required and column 6 is an optional discount sprite, so a row with six columns leaves
        /// discountSprite null.
        /// </summary>
        private void LoadConfigPaymentItems(string filename, List<PaymentConfigItem> list)
        {
            CapsConfig.LoadConfigFile(filename, (values) =>
            {
                PaymentConfigItem item = new PaymentConfigItem();
                item.payIndex = values[0].ToInt();
                item.money = values[1];
                item.gold = values[2].ToInt();
                item.bonus = values[3].ToInt();
                item.isAddHeartMax = values[4].ToInt();
                item.iconSprite = values[5];
                if (values.Length > 6)
                {
                    item.discountSprite = values[6];
                }
                list.Add(item);
            }, null);
        }

        /// <summary>
        /// Reads the payment types, then the item lists for the current language, then clones one
        /// panel per type with one row per item, and finally hides rows and removes types that
        /// PaymentManager cannot serve.
        /// </summary>
        void LoadConfig()
        {
            CapsConfig.LoadConfigFile("PaymentTypes", (values) =>
            {
                PaymentConfigType item = new PaymentConfigType();
                item.payMethod = values[0].ToInt();
                item.name = values[1];
                item.spriteName = values[2];
                m_paymentTypes.Add(item);
            }, null);

            // Only Chinese loads the second list used by ZalreRelSms. Any language other than
            // Chinese or English loads no items, so every payment type is then pruned below.
            if(GameEnviroment.Instance.CurLanguage == Language.Chinese)
            {
                LoadConfigPaymentItems("PaymentItems_zalrerel", m_paymentItems);
                LoadConfigPaymentItems("PaymentItems_tp", m_paymentTpItems);
            }

            if(GameEnviroment.Instance.CurLanguage == Language.English)
            {
                LoadConfigPaymentItems("PaymentItems", m_paymentItems);
            }

            // Each type gets its own clone of the coin panel template, named CoinPanel1,
            // CoinPanel2 and so on, under the same parent as the template.
            for (int i = 0; i < m_paymentTypes.Count; ++i)
            {
                GameObject copyObj = GameObject.Instantiate(m_coinPanel.gameObject) as GameObject;
                copyObj.transform.parent = m_coinPanel.transform.parent;
                copyObj.transform.localPosition = Vector3.zero;
                copyObj.transform.localScale = Vector3.one;
                copyObj.name = "CoinPanel" + (i + 1);
                copyObj.SetActive(true);

                UIPanel panel = copyObj.transform.GetComponent<UIPanel>();
                m_paymentTypes[i].panel = panel;
                m_coinPanels.Add(panel);

                List<UIStore.PaymentConfigItem> curPaymentItems;
                if(m_paymentTypes[i].payMethod == (int)PurchaseMethod.ZalreRelSms)
                {
                    curPaymentItems = m_paymentTpItems;
                }
                else
                {
                    curPaymentItems = m_paymentItems;
                }

                // BuyItem1 inside the clone becomes row 0 and the rest are copies of it, so
                // items[j] always lines up with entry j of the type's item list; an empty list
                // leaves items empty.
                Transform baseItem = panel.transform.FindChild("BuyItem1");

                for (int j = 0; j < curPaymentItems.Count; ++j)
                {
                    Transform itemRoot = baseItem;
                    if (j != 0)
                    {
                        copyObj = GameObject.Instantiate(baseItem.gameObject) as GameObject;
                        copyObj.transform.parent = panel.transform;
                        copyObj.transform.localPosition = Vector3.zero;
                        copyObj.transform.localScale = Vector3.one;
                        copyObj.name = "BuyItem" + (j + 1);
                        itemRoot = copyObj.transform;
                    }
                    // Dragging any row scrolls its own panel's scroll view.
                    itemRoot.GetComponent<UIDragScrollView>().scrollView = panel.transform.GetComponent<UIScrollView>();

                    m_paymentTypes[i].items.Add(itemRoot);
                }
            }

            // Walks backward so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = m_paymentTypes.Count - 1; i >= 0; --i)
            {
                bool allItemNotUsed = true;
                List<UIStore.PaymentConfigItem> curPaymentItems;
                if (m_paymentTypes[i].payMethod == (int)PurchaseMethod.ZalreRelSms)
                {
                    curPaymentItems = m_paymentTpItems;
                }
                else
                {
                    curPaymentItems = m_paymentItems;
                }

                for (int j = 0; j < curPaymentItems.Count; ++j)
                {
                    // A row counts as usable only when PaymentManager returns a sub-item for its
                    // pay index and this type's method. Unusable rows are hidden but stay in
                    // items, so row and config indices still match.
                    if (PaymentManager.GetInstance().GetPaymentSubItem(curPaymentItems[j].payIndex, (PurchaseMethod)m_paymentTypes[i].payMethod) == null)
                    {
                        m_paymentTypes[i].items[j].gameObject.SetActive(false);
                        continue;
                    }
                    allItemNotUsed = false;
                }
                // A type with no usable row, including one with an empty item list, has its panel
                // hidden and is dropped from m_paymentTypes; m_coinPanels still holds that panel.
                if (allItemNotUsed)
                {
                    m_paymentTypes[i].panel.gameObject.SetActive(false);
                    m_paymentTypes.RemoveAt(i);
                    continue;
                }
            }
        }
        /// <summary>
        /// Builds one selector row per remaining type, sets its label and icon, wires selection,
        /// sizes and places each type's panel, and fills that panel's rows through InitCoinItems.
        /// </summary>
        void InitCoinTypes()
        {
            Transform baseItemTrans = m_payTypePanel.transform.FindChild("Item1");
            float initPosY = baseItemTrans.localPosition.y;
            // Shared by the click handlers below so that one click can reset every type's arrow.
            UISprite[] stateImgs = new UISprite[m_paymentTypes.Count];

            // With no types the template row is hidden and the loop is skipped; OnUpdate then
            // shows the no-payment message on the coin tab.
            if(m_paymentTypes.Count == 0)
            {
                baseItemTrans.gameObject.SetActive(false);
            }

            for (int i = 0; i < m_paymentTypes.Count; ++i)
            {
                int index = i;
                Transform itemTrans = baseItemTrans;
                // Type 0 reuses the template row and later types get clones.
                if (i != 0 && m_paymentTypes.Count != 1)
                {
                    GameObject copyObj = GameObject.Instantiate(baseItemTrans.gameObject) as GameObject;
                    copyObj.transform.parent = baseItemTrans.parent;
                    copyObj.transform.localPosition = Vector3.zero;
                    copyObj.transform.localScale = Vector3.one;
                    itemTrans = copyObj.transform;
                }
                // With exactly one type the selector row is hidden and never added to
                // m_payTypeTrans; RefreshIconTypePosition is then skipped at the end, so that
                // empty list is never indexed.
                if (m_paymentTypes.Count == 1)
                {
                    itemTrans.gameObject.SetActive(false);
                }
                else
                {
                    m_payTypeTrans.Add(itemTrans);
                }
                PaymentConfigType typeInfo = m_paymentTypes[i];

                Transform tpHint = itemTrans.FindChild("TpHint");
                UILabel label = itemTrans.FindChild<UILabel>("Name");
                UISprite icon = itemTrans.FindChild<UISprite>("Icon");
                UISprite stateImg = itemTrans.FindChild<UISprite>("StateImg");

                // The hint is hidden only for ZalreRel_SDK_SMS and shown for every other method.
                tpHint.gameObject.SetActive(!(typeInfo.payMethod == (int)PurchaseMethod.ZalreRel_SDK_SMS));
                
                // Type 0 keeps the template's sprite as the initial selection, and every other
                // type starts with StoreTypeArrow2.
                if (i != 0)
                    stateImg.spriteName = "StoreTypeArrow2";
                
                stateImg.MakePixelPerfect();

                stateImgs[i] = stateImg;
                // For this method the label and icon come from Android metadata when it is
                // present, and fall back to the config name and sprite when it is null or empty.
                if (typeInfo.payMethod == (int)PurchaseMethod.ZalreRel_SDK_AliPay)
                {
                    string aliPayName = GameEnviroment.Instance.GetMetaStringAndroid("LandeTro_Payment3PartyName");
                    string aliPaySprite = GameEnviroment.Instance.GetMetaStringAndroid("LandeTro_Payment3PartySprite");
                    if (string.IsNullOrEmpty(aliPayName))
                    {
                        label.text = typeInfo.name;
                    }
                    else
                    {
                        label.text = aliPayName;
                    }

                    if (string.IsNullOrEmpty(aliPaySprite))
                    {
                        icon.spriteName = typeInfo.spriteName;
                    }
                    else
                    {
                        icon.spriteName = aliPaySprite;
                    }
                }
                else
                {
                    label.text = typeInfo.name;
                    icon.spriteName = typeInfo.spriteName;
                }

                // Clicking a selector row selects that type, resets every arrow to
                // StoreTypeArrow2, marks this one with StoreTypeArrow1, and re-lays out the
                // selector, which also switches the active panel.
                itemTrans.gameObject.AddChildComponentMouseClick(() =>
                {
                    m_curSelectedPayType = index;
                    for (int j = 0; j < stateImgs.Length; ++j)
                    {
                        stateImgs[j].spriteName = "StoreTypeArrow2";
                        stateImgs[j].MakePixelPerfect();
                    }
                    stateImg.spriteName = "StoreTypeArrow1";
                    stateImg.MakePixelPerfect();
                    RefreshIconTypePosition(initPosY);
                });
                // A single type's panel is clipped to 700 wide and the full selector view height.
                if (m_paymentTypes.Count == 1)
                {
                    Vector2 size = m_payTypePanel.GetViewSize();
                    m_paymentTypes[i].panel.baseClipRegion = new Vector4(0, 0, 700, size.y);
                }
                else
                {
                    // Panels shift by 56 per type and are clipped 56 shorter per type to leave
                    // room for the selector rows. With 3 types the y offsets are 28, -28 and -84.
                    m_paymentTypes[i].panel.LocalPositionY(-56 * i + (m_paymentTypes.Count - 2) * 56 / 2);
                    Vector2 size = m_payTypePanel.GetViewSize();
                    m_paymentTypes[i].panel.baseClipRegion = new Vector4(0, 0, 700, size.y - 56 * m_paymentTypes.Count);
                }
                InitCoinItems(m_paymentTypes[i]);
            }
            if (m_paymentTypes.Count != 1)
            {
                RefreshIconTypePosition(initPosY);
            }
        }

        /// <summary>
        /// Rows up to the selected one stack downward from the top at 56 spacing, and the rest
        /// stack up from the bottom of the view. With 3 types and type 0 selected on view height H,
        /// the rows sit at base, base-H+112 and base-H+56. Only the selected type's panel is left
        /// active.
        /// </summary>
        void RefreshIconTypePosition(float base_y)
        {
            for (int i = 0; i < m_paymentTypes.Count; ++i)
            {
                if (i <= m_curSelectedPayType)
                {
                    m_payTypeTrans[i].LocalPositionY(base_y - 56 * i);
                }
                else
                {
                    m_payTypeTrans[i].LocalPositionY(base_y - m_payTypePanel.GetViewSize().y + 56 * (m_paymentTypes.Count - i));
                    
                }
                m_paymentTypes[i].panel.gameObject.SetActive(i == m_curSelectedPayType);
            }
        }

        void InitCoinItems(PaymentConfigType type)
        {
            // Visible rows start at half the panel's view height and step down by 128; hidden rows
            // take no slot, so if row 0 is hidden, rows 1 and 2 land at base_s and base_s-128.
            float base_s = type.panel.GetViewSize().y / 2;
            int index = 0;
            for (int i = 0; i < type.items.Count; ++i)
            {
                Transform item = type.items[i];
                if (!item.gameObject.activeSelf)
                    continue;

                item.LocalPositionY(base_s - 128 * index);
                index++;
                List<PaymentConfigItem> curPaymentItems;
                if (type.payMethod == (int)PurchaseMethod.ZalreRelSms)
                {
                    curPaymentItems = m_paymentTpItems;
                }
                else
                {
                    curPaymentItems = m_paymentItems;
                }
                // The config is picked by i rather than by the visible slot count, so each row
                // gets the config entry it was cloned for.
                PaymentConfigItem config = curPaymentItems[i];
                UILabel priceLabel = item.FindChild("BuyCoinBtn/PriceBtnText").GetComponent<UILabel>();
               
                UISprite icon = item.FindChild<UISprite>("Icon");
                UISprite bgSprite = item.FindChild<UISprite>("BG");
                NumberDrawer coin = item.FindChild("CoinNumber").GetComponent<NumberDrawer>();
                NumberDrawer bonus = item.FindChild("ExtraGold").GetComponent<NumberDrawer>();
                UILabel bonusEn = item.FindChild<UILabel>("ExtraGoldEn");
                UISprite discountImg = item.FindChild<UISprite>("DiscountImg");
                Transform heartMaxImg = item.FindChild("HeartMaxImg");
                UIButton buyBtn = item.FindChild<UIButton>("BuyCoinBtn");

                // Only rows that passed the GetPaymentSubItem check in LoadConfig reach this
                // lookup.
                PaymentManager.PaymentSubItem sub_item = PaymentManager.GetInstance().GetPaymentItemByIndex(config.payIndex).SubItems[(PurchaseMethod)type.payMethod];

                priceLabel.text = sub_item.PriceStr;
                icon.spriteName = config.iconSprite;
                icon.MakePixelPerfect();
                coin.SetNumberRapid(config.gold);
                // The bonus number shows only when the bonus is nonzero, and the text label only
                // when it is positive, with a fixed suffix after the number.
                bonus.gameObject.SetActive(config.bonus != 0);
                bonus.SetNumberRapid(config.bonus);

                if (config.bonus > 0)
                {
                    bonusEn.text = config.bonus + "%折扣";
                    bonusEn.gameObject.SetActive(true);
                }
                else
                {
                    bonusEn.gameObject.SetActive(false);
                }

                discountImg.gameObject.SetActive(!string.IsNullOrEmpty(config.discountSprite));
                if (!string.IsNullOrEmpty(config.discountSprite))
                {
                    discountImg.spriteName = config.discountSprite;
                    bgSprite.spriteName = "StoreSubBgBright";
                }

                // The heart image shows only when isAddHeartMax is exactly 1.
                heartMaxImg.gameObject.SetActive(config.isAddHeartMax == 1);

                if (PaymentManager.PurchaseInTotal < 4.99f && sub_item.Price + PaymentManager.PurchaseInTotal >= 4.99f)
                {
                    discountImg.gameObject.SetActive(false);
                }
                else
                {
                    discountImg.gameObject.SetActive(false);
                }

                // The handler reads m_curSelectedPayType when clicked, so it pays with the
                // currently selected type rather than the type captured when the row was built.
                buyBtn.gameObject.AddChildComponentMouseClick(() =>
                {
                    PaymentManager.GetInstance().PaymentPriority = PayPriority.None;
                    PaymentManager.GetInstance().PayingMethod = (PurchaseMethod)m_paymentTypes[m_curSelectedPayType].payMethod;
                    PaymentManager.GetInstance().BuyCoins(config.payIndex);
                });
            }
        }

        /// <summary>
        /// Takes effect only on the next OnShow.
        /// </summary>
        public void ShowTab(StoreTab tab)
        {
            m_toShowTab = tab;
        }

        /// <summary>
        /// Choosing the tab that is already selected returns at once, so neither board is rebuilt.
        /// The coin board is built in OnCreate and is not refreshed here.
        /// </summary>
        public void SetTab(StoreTab tab)
        {
            if (m_curTabType == tab)
                return;

            m_curTabType = tab;
            // Resetting this flag lets OnUpdate show the no-payment message again when the coin
            // tab is opened.
            m_noCoinPaymentShown = false;
            for (int i = 0; i < m_tabs.Length; i++)
            {
                if (i == (int)tab)
                {
                    m_tabs[i].gameObject.SetActive(true);
                    m_boards[i].gameObject.SetActive(true);
                }
                else
                {
                    m_tabs[i].gameObject.SetActive(false);
                    m_boards[i].gameObject.SetActive(false);
                }
            }
            if (m_curTabType == StoreTab.GIFT)
            {
                RefreshGiftBag();
            }
            if (m_curTabType == StoreTab.ITEM)
            {
                RefreshItems();
            }
        }
        
        public void ShowStartPackage()
        {
        }

        /// <summary>
        /// Applies any tab requested by ShowTab, clears the request, and records the time for the
        /// quick-close check in OnHide.
        /// </summary>
        public override void OnShow()
        {
            base.OnShow();
            if (m_toShowTab != StoreTab.NONE)
            {
                SetTab(m_toShowTab);
                m_toShowTab = StoreTab.NONE;
            }
            m_showTime = Timer.GetSysTimeSinceStartUp();
        }

        /// <summary>
        /// Closing the store less than 2 seconds after it opened changes the pay score with
        /// CloseMallIn2Sec.
        /// </summary>
        public override void OnHide()
        {
            base.OnHide();
            m_noCoinPaymentShown = false;
            if (Timer.GetSysTimeSinceStartUp() - m_showTime < 2)
            {
                LocalUser.Current.ChangePayScore(PayScores.CloseMallIn2Sec);
            }
        }

        /// <summary>
        /// While payment SDK initialization has not succeeded, it retries Reconnect at most once
        /// every 15 seconds, except in the Windows editor.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!PaymentManager.GetInstance().InitPaymentSDKResult)
            {
                if (Application.platform != RuntimePlatform.WindowsEditor)
                {
                    if (Timer.GetSysTimeSinceStartUp() - m_lastConnectTime > 15)
                    {
                        m_lastConnectTime = Timer.GetSysTimeSinceStartUp();
                        PaymentManager.GetInstance().Reconnect();
                    }
                }
            }
            // With no usable payment type, the coin tab has nothing to show, so a message is
            // raised once each time that tab is opened.
            if (m_curTabType == StoreTab.COIN)
            {
                if(m_paymentTypes.Count == 0 && !m_noCoinPaymentShown)
                {
                    m_noCoinPaymentShown = true;
                    UIMessageBox.Show(Localization.Get("UIStoreNoCoinPayment"));
                }
            }
        }

        /// <summary>
        /// Collects the available bags that have a positive Order and sorts them. It binds each bag
        /// to a pooled row, creating rows as needed, and stacks the rows down from y 240 by each
        /// row's collider height; with 200-high colliders, rows sit at 240, 40 and -160. Unused
        /// rows are hidden and the scroll view is reset.
        /// </summary>
        void RefreshGiftBag()
        {
            GGManager.Log("UIStore RefreshGiftBag");
            float pos_y = 240;
            int i = 0;
            List<GiftBag> HasSaleGitBag = new List<GiftBag>();
            for (int j = 0; j < CapsConfig.GiftBags.Count; j++)
            {
                GiftBag bag = CapsConfig.GiftBags[j];
                if (bag.IsAvailable() && bag.Order > 0)
                {
                    HasSaleGitBag.Add(bag);
                }
            }

            HasSaleGitBag = HasSaleGitBag.OrderBy(p => p.Order).ToList();

            for (int j = 0; j < HasSaleGitBag.Count; j++)
            {
                if (i >= m_giftbagTrans.Count)
                {
                    GiftBagTrans trans = new GiftBagTrans(m_giftItem, SetTab, BuyGiftBagFunc);
                    m_giftbagTrans.Add(trans);
                }

                m_giftbagTrans[i].trans.gameObject.SetActive(true);
                m_giftbagTrans[i].RefreshInfo(HasSaleGitBag[j]);
                
                m_giftbagTrans[i].trans.LocalPositionY(pos_y);
                pos_y -= m_giftbagTrans[i].trans.GetComponent<BoxCollider>().size.y;
                i++;
            }
            for (; i < m_giftbagTrans.Count; i++)
            {
                m_giftbagTrans[i].trans.gameObject.SetActive(false);
            }
            m_giftScorllView.ResetPosition();

        }

        /// <summary>
        /// Matches the Action&lt;int&gt; shape that GiftBagTrans expects, using no callback and the
        /// reward popup.
        /// </summary>
        public void BuyGiftBagFunc(int giftBagID)
        {
            BuyGiftBag(giftBagID);
        }

        /// <summary>
        /// Finds bags by linear search, and an unknown id does nothing. PayType 0 bags are paid in
        /// coins: if ConsumeCoins succeeds the purchase completes at once, and otherwise nothing
        /// more happens here. Other bags go to PaymentManager with SmsFirst priority and complete
        /// through the callback.
        /// </summary>
        public void BuyGiftBag(int giftBagID, Action callback = null, bool showBuyUI = true)
        {
            GGManager.Log("UIStore BuyGiftBag:" + giftBagID);
            for (int i = 0; i < CapsConfig.GiftBags.Count; i++)
            {
                GiftBag bag = CapsConfig.GiftBags[i];
                if (bag.Id == giftBagID)
                {
                    m_curBuyingGiftBag = bag;
                    m_buyGiftCallback = callback;

                    if (bag.PayType == 0)
                    {
                        if (PaymentManager.GetInstance().ConsumeCoins((int)bag.Price))
                        {
                            ProcessBuyGiftBag(showBuyUI);
                            if (!GlobalVars.DeveloperMode && GameEnviroment.Instance.EnableTD)
                            {
                                TDGAItem.OnPurchase(bag.Name, 1, bag.Price);
                                TDGAItem.OnUse(bag.Name, 1);
                            } 
                            if (GameEnviroment.Instance.EnableGA)
                            {
                                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", bag.Price, "Purchase", bag.Name);
                            }
                            // ProcessBuyGiftBag has already rebuilt the list, so this only
                            // switches boards when the gift tab is not the current one.
                            SetTab(StoreTab.GIFT);
                            if (GlobalVars.UseSFX)
                            {
                                AudioController.Play("Purchase");
                            }
                        }
                    }
                    else
                    {
                        PaymentManager.GetInstance().PaymentPriority = PayPriority.SmsFirst;
                        PaymentManager.GetInstance().BuyGiftBag(m_curBuyingGiftBag.PayIndex, () => ProcessBuyGiftBag(showBuyUI), PurchaseMethod.None);
                    }

                }
            }
        }

        /// <summary>
        /// Completes a purchase of m_curBuyingGiftBag. It increments the bought count at the bag's
        /// Id index, saves the counts to DB, uploads user data, and rebuilds the gift list. It then
        /// shows the rewards or a success message, and either one runs m_buyGiftCallback when it
        /// closes.
        /// </summary>
        public void ProcessBuyGiftBag(bool showBuyUI)
        {
            GGManager.Log("UIStore ProcessBuyGiftBag");
            LocalUser.Current.HasBuyGiftBags[m_curBuyingGiftBag.Id]++;
            DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
            CloudLoginManager.Instance.UploadUserData();
            RefreshGiftBag();
            
            if (showBuyUI)
            {
                UIGetGiftBag.Pop(m_curBuyingGiftBag.Rewards, () =>
                {
                    if (m_buyGiftCallback != null)
                    {
                        m_buyGiftCallback();
                    }
                });
            }
            else
            {
                UIMessageBox.Show(Localization.Get("PurchaseGiftSucceed"), true, () =>
                {
                    if (m_buyGiftCallback != null)
                    {
                        m_buyGiftCallback();
                    }
                });
            }
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("Purchase");
            }
        }
        
        /// <summary>
        /// Lays the items out in a 3-column grid from the template cell, 175 apart across and 240
        /// apart down; item 4 lands one column right and one row down. Clones are made only while
        /// the pool is smaller than the item list, so later refreshes reuse the same cells.
        /// </summary>
        private void RefreshItems()
        {
            for (int i = 0; i < m_storeItems.Count; ++i)
            {
                Transform item;
                if (i > 0 && m_items.Count < m_storeItems.Count)
                {
                    item = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                    m_items.Add(item);
                }
                item = m_items[i];
                item.name = "Item" + i;
                item.LocalPositionX(m_items[0].localPosition.x + i % 3 * 175);
                item.LocalPositionY(m_items[0].localPosition.y - i / 3 * 240);

                item.FindComponent<UILabel>("ItemName").text = Localization.Get("ItemName" + m_storeItems[i].Item.ToInt());

                item.FindComponent<UISprite>("ItemIcon").spriteName = m_storeItems[i].Item.ToString();
                item.FindComponent<NumberDrawer>("ItemPrice").SetNumberRapid(m_storeItems[i].Price);

                GameItem bindItem = m_storeItems[i];
                item.FindComponent<UIButton>("ItemBtn").gameObject.AddChildComponentMouseClick(() =>
                {
                    PaymentManager.GetInstance().CartType = "UIStore";
                    GlobalVars.UsingItem = bindItem.Item;
                    UIGetItem itemUI = UIWindowManager.Singleton.GetUIWindow<UIGetItem>();
                    itemUI.ReturnWindow = this;
                    BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(itemUI);
                });

                // The item whose value converts to 24 is always hidden.
                if(m_storeItems[i].Item.ToInt() == 24)
                {
                    GGManager.Log("隐藏鸡蛋");
                    m_items[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// One gift bag row cloned from the template. RefreshInfo can rebind it to another bag, and
        /// clicking it calls OnBuy, which calls back into the store through the two delegates given
        /// to the constructor.
        /// </summary>
        private class GiftBagTrans
        {
            public Transform trans;
            private Action<StoreTab> m_setTabFunc;
            private Action<int> m_buyGiftBagFunc;
            private GiftBag m_bag;
            private UILabel m_price;
            private UILabel m_salePrice;
            private UILabel m_name;
            private UILabel m_nameEn;
            private UILabel m_saleCoin;
            private UILabel m_discountCoin;
            private Transform m_saleLine;


            private Transform m_item;
            public List<Transform> items = new List<Transform>();
            /// <summary>
            /// Pool of reward slot clones that RefreshInfo reuses across bags.
            /// </summary>
            private List<Transform> m_items = new List<Transform>() { };

            private UISprite m_bg;
            private UISprite m_discountBg;
            private UISprite m_limitedBg;

            /// <summary>
            /// Positions of up to six reward slots, taken from the Item1Tag to Item6Tag children in
            /// order.
            /// </summary>
            private List<Transform> m_itemTags = new List<Transform>();
            public GiftBagTrans(Transform instance, Action<StoreTab> setTabFunc, Action<int> buyGiftBagFunc)
            {
                GameObject copyObj = GameObject.Instantiate(instance.gameObject) as GameObject;
                copyObj.gameObject.SetActive(true);
                trans = copyObj.transform;
                trans.parent = instance.parent;
                trans.localScale = Vector3.one;
                trans.localPosition = Vector3.zero;

                m_setTabFunc = setTabFunc;
                m_buyGiftBagFunc = buyGiftBagFunc;
                m_price = trans.FindChild<UILabel>("Price");
                m_salePrice = trans.FindChild<UILabel>("SalePrice");
                m_name = trans.FindChild<UILabel>("GiftBagName");
                m_nameEn = trans.FindChild<UILabel>("GiftBagNameEn");
                m_saleCoin = trans.FindChild<UILabel>("SaleCoin");
                m_discountCoin = trans.FindChild<UILabel>("DiscountCoin");

                m_saleLine = trans.FindChild("SaleLine");

                m_bg = trans.FindChild<UISprite>("BG");
                m_discountBg = trans.FindChild<UISprite>("DiscountBg");
                m_limitedBg = trans.FindChild<UISprite>("LimitedBg");

                Transform list = trans.FindChild("List");

                for (int i = 1; i <= 6; i++)
                {
                    m_itemTags.Add(list.FindChild("Item" + i + "Tag"));
                }
                m_item = list.FindChild("Item");
                m_item.gameObject.SetActive(false);

                trans.gameObject.AddChildComponentMouseClick(OnBuy);
            }

            /// <summary>
            /// Coin bags (PayType 0) show Price and Discount[0] as coin numbers and hide the money
            /// labels. Other bags show both as formatted prices with the sale line shown. Type 2
            /// uses the set-1 sprites with the limited badge visible, and other types use set 2
            /// with the badge hidden. Reward slot i sits at tag i, and extra pooled slots are
            /// hidden.
            /// </summary>
            public void RefreshInfo(GiftBag bag)
            {
                m_bag = bag;
                GGManager.Log("GiftBagTrans RefreshInfo bag.PayType:" + bag.PayType);

                if (bag.PayType == 0)
                {
                    m_salePrice.text = string.Empty;
                    m_price.text = string.Empty;
                    m_saleLine.gameObject.SetActive(false);
                    m_saleCoin.gameObject.SetActive(true);
                    m_saleCoin.text = bag.Price.ToString();
                    m_discountCoin.gameObject.SetActive(true);
                    m_discountCoin.text = bag.Discount[0].ToString();
                }
                else
                {
                    m_salePrice.text = string.Format(Localization.Get("PriceFormat"), bag.Price);
                    m_price.text = string.Format(Localization.Get("PriceFormat"), bag.Discount[0]);
                    m_saleLine.gameObject.SetActive(true);
                    m_saleCoin.gameObject.SetActive(false);
                    m_discountCoin.gameObject.SetActive(false);
                }

                GGManager.Log("GiftBagTrans RefreshInfo bag.type:" + bag.type + "  name:" + bag.Name);
                if (bag.type == 2)
                {
                    m_bg.spriteName = "PackBg1";
                    m_discountBg.spriteName = "PackDiscountBg1";
                    m_limitedBg.spriteName = "LimitedBg1";
                }
                else
                {
                    m_bg.spriteName = "PackBg2";
                    m_discountBg.spriteName = "PackDiscountBg2";
                    m_limitedBg.spriteName = "LimitedBg2";
                }
                m_limitedBg.gameObject.SetActive(bag.type == 2);

                m_limitedBg.GetComponentsInChildren<UILabel>(true)[0].text = "限时";

                m_name.text = bag.Name;
                m_nameEn.text = bag.Name;
                for (int i = 0; i < bag.Rewards.Items.Count; i++)
                {
                    if (i >= m_items.Count)
                    {
                        GameObject obj = GameObject.Instantiate(m_item.gameObject) as GameObject;
                        obj.transform.parent = m_item.parent;
                        obj.transform.localScale = m_item.localScale;
                        obj.transform.localPosition = m_itemTags[i].localPosition;

                        m_items.Add(obj.transform);
                    }
                    m_items[i].gameObject.SetActive(true);
                    UIMission.RefreshReward(m_items[i], bag.Rewards.Items[i], false);
                }
                for (int i = bag.Rewards.Items.Count; i < m_items.Count; i++)
                {
                    m_items[i].gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// Coin bags ask for confirmation when the user has at least Price coins, and otherwise
            /// offer to switch to the coin tab. Each dialog button closes the popup window before
            /// it acts. Other bags start the purchase straight away.
            /// </summary>
            private void OnBuy()
            {
                GGManager.Log("GiftBagTrans OnBuy");
                GGManager.Log("GiftBagTrans OnBuy2");
                if (m_bag.PayType == 0)
                {
                    GGManager.Log("GiftBagTrans OnBuy3");
                    if (LocalUser.Current.Coins >= m_bag.Price)
                    {
                        GGManager.Log("GiftBagTrans OnBuy4");
                        string showString = String.Format(Localization.Get("PurchaseGiftConfirm"), m_bag.Name);
                        UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftCancel_RightOK;
                        UIMessageBox.ShowConfirm(showString, false, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        }, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            m_buyGiftBagFunc(m_bag.Id);
                        },
                        Localization.Get("Cancel"), Localization.Get("Confirm"));
                    }
                    else
                    {
                        GGManager.Log("GiftBagTrans OnBuy5");
                        UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftCancel_RightOK;
                        UIMessageBox.ShowConfirm(Localization.Get("BuyGoldConfirm"), true, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        }, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            m_setTabFunc(StoreTab.COIN);
                        },
                        Localization.Get("Cancel"), Localization.Get("Confirm"));
                    }
                }
                else
                {
                    m_buyGiftBagFunc(m_bag.Id);
                }
            }
        }

        /// <summary>
        /// One row of a payment items config; payIndex is the key passed to PaymentManager lookups
        /// and to BuyCoins.
        /// </summary>
        public class PaymentConfigItem
        {
            public int payIndex;
            public string money;
            public int gold;
            public int bonus;
            public int isAddHeartMax;
            public string iconSprite;
            public string discountSprite;
        }

        /// <summary>
        /// One payment method. panel is set in LoadConfig, and items holds that panel's rows in the
        /// same order as the method's item list.
        /// </summary>
        public class PaymentConfigType
        {
            public int payMethod;
            public string name;
            public string spriteName;
            public UIPanel panel;

            public List<Transform> items = new List<Transform>();
        }
    }
