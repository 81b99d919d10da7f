/*
 * Exception type whose only constructor hands its message to the base Exception.
 */
using System;

namespace SoldeTor.Utility.Server.API.V2 {
    public class GarveNixApiException : Exception {

        public GarveNixApiException(string message) : base(message) {

        }

    }
}
