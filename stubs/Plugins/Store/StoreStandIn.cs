// Stand-in for the platform store's billing service (in-app purchases), to which FInAppStore hands purchases on: there is no store account or payment here, so every purchase ends unpaid (cancelled) and restoring finds nothing. Only a test's own call (answerPaidForTests) makes it answer paid; nothing in the game or the host sets it.
using System;
using System.Collections.Generic;

public static class StoreStandIn
{
    /// <summary>Set by tests only: purchases are then answered paid, with a receipt.</summary>
    public static bool answerPaidForTests;

    static readonly List<string> paidProducts = new List<string>();

    /// <summary>Answers (productId, receipt) at once; a null receipt means not paid.</summary>
    public static void Purchase(string productId, Action<string, string> answer)
    {
        string receipt = null;
        if (answerPaidForTests && !string.IsNullOrEmpty(productId))
        {
            if (!paidProducts.Contains(productId))
            {
                paidProducts.Add(productId);
            }
            receipt = Receipt(productId);
        }
        answer(productId, receipt);
    }

    public static bool IsPurchased(string productId)
    {
        return paidProducts.Contains(productId);
    }

    /// <summary>Answers (productId, receipt) for each product this store was paid for.</summary>
    public static void RestoreTransactions(Action<string, string> answer)
    {
        foreach (string productId in paidProducts.ToArray())
        {
            answer(productId, Receipt(productId));
        }
    }

    /// <summary>For tests: back to unpaid answers and no paid products.</summary>
    public static void ResetForTests()
    {
        answerPaidForTests = false;
        paidProducts.Clear();
    }

    static string Receipt(string productId)
    {
        return "store-stand-in-receipt:" + productId;
    }
}
