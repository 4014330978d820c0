public enum StartPurchaseMessage
{
    /// <summary>
    /// Zero is the unknown-error code, so an unset value reads as failure, not success.
    /// </summary>
    START_TRANSACTION_UNKNOWN_ERROR  = 0, // If sth went wrong
    START_TRANSACTION_SUCCESS = 1, // If transaction has started successfuly
    INCORRECT_PRODUCT_TYPE = 2, // Product was not found in db
    INCORRECT_USER_ID = 3, // User was not found in db
    INSUFFICIENT_PLACE_IN_USER_INVENTORY = 4, // If buying a product occupy some places in inventory, user has no free space
    USER_ALREADY_OWNS_THAT_PRODUCT = 5, // If user want to buy a product which has already owned
    USER_REACHED_MAX_PAGES_NUMBER = 6 // If user has reached maximum number of pages
}
