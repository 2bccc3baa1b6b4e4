/*
 * Exception whose ToString reports that the server refused the request.
 */
using System;

namespace PelmeVel
{
    public class ForbiddenException : System.Exception
    {
        public override string ToString()
        {
            return "Server refuses to fulfill the request";
        }
    }
}
