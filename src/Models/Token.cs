/*
 * Plain holder for a token string, its integer expires value and its TokenType.
 */
using RenveTec.Logic;
using Newtonsoft.Json;
using System;

namespace RenveTec.Models
{
    public class Token
    {
        public string token { get; set; }
        public int expires { get; set; }

        public TokenType Type { get; set; }

        public Token()
        {
        }
    }
}
