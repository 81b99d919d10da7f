/*
 * Event data carrying a function name and an optional array of string arguments; with the
 * one-argument constructor Args stays null.
 */
using System;

namespace CALBEREL.SoldeTor.UI.Controls
{
    public class WebViewJSArgs : EventArgs
    {
        public WebViewJSArgs(string functionName)
        {
            Args = null;
            FunctionName = functionName;
        }

        public WebViewJSArgs(string functionName, string[] args)
            : this(functionName)
        {
            Args = args;
        }

        public string[] Args { get; private set; }
        public string FunctionName { get; private set; }
    }
}
