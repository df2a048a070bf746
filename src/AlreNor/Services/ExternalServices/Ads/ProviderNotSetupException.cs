/*
 * Exception whose fixed message says no provider has been set up.
 */
using System;

namespace AlreNor.Services.ExternalServices.Ads
{
    public class ProviderNotSetupException : Exception
    {
        public ProviderNotSetupException() : base("YOU DO NOT SETUP ANY PROVIDER, DON'T TRY TO USE SOMETHING THAT DOESN'T EXIST. IT'S BAD") { }
    }
}
