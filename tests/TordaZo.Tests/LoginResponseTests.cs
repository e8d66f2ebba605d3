/*
 * Checks planInUse and LoginResponse without any server. A plan whose expire_date, written in the
 * API's format, lies a minute in the past reads as Expired. An account marked premium, expired and
 * at its device limit answers true to each matching check.
 */
using System;
using Xunit;

namespace TordaZo.Tests
{
    public class LoginResponseTests
    {
        [Fact]
        public void PastPlanIsExpired()
        {
            planInUse plan = new planInUse();
            // Uses the same invariant "yyyy-MM-dd HH:mm:ss" format the provider API sends.
            plan.expire_date = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            Assert.Equal("Expired", plan.evaluateRemaining());
        }

        [Fact]
        public void ConnectRulesRefuseWhereTheAccountSaysSo()
        {
            LoginResponse response = new LoginResponse();
            response.account = new Account();
            response.account.is_premium = "1";
            response.expire = 1;
            response.maxSimultaneousUse = 2;
            response.simultaneousUse = 2;

            Assert.True(response.isPremium());
            Assert.True(response.isExpired());
            Assert.True(response.isMaxDeviceReached());
        }
    }
}
