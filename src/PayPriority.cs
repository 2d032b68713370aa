/// <summary>
/// Which payment method PaymentManager prefers for the next purchase: None keeps the current
/// method, SmsFirst picks an operator (SMS) method when the item has one.
/// </summary>
public enum PayPriority
{
    None,
    SmsFirst,
}
