/// <summary>
/// How a payment item is paid: a store, an operator or a payment SDK. PaymentManager keeps one sub
/// item per method; None stands for "the method currently in use". The numbers are the ones the
/// config tables (PaymentTypes) use.
/// </summary>
public enum PurchaseMethod
{
    None = 0,
    Unity_IAP = 1,
    WP_MG = 2,
    LianZhong_SDK_SMS = 3,
    ZalreRelSms = 4,
    ZalreRel_SDK_SMS = 5,
    ZalreRel_SDK_AliPay = 6,
}
