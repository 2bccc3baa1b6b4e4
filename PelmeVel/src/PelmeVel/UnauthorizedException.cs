/*
 * Thrown by OnlineConfigProxy on HTTP 401; ToString returns a fixed message instead of the default
 * text.
 */
using System;

namespace PelmeVel
{
    public class UnauthorizedException : Exception
    {
        public override string ToString()
        {
            return "Unauthorized access to the resource. Indicates that the requested resource requires authentication";
        }
    }
}
