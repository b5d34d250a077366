/*
 * Runs one SNMP get, walk or set from the command line and prints the outcome. The arguments are
 * split into dash options and positional words: the words give the command, address and OID, and
 * the options build a v3 context when -u is given, or a v1 community context otherwise, plus the
 * timeout and retry count. The client and the value converter come from a service provider built
 * with UseSnmp, and every varbind shown goes through Print. The exit code is 0 for an Ok result, 1
 * for any other result and 2 for a usage error or an unknown command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using WELTERIX.Snmp;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

namespace SnmpExample;

/// <summary>
/// get|walk|set HOST:PORT OID [i NUMBER | s TEXT] with -c COMMUNITY (v1) or -u USER [-l LEVEL -a AUTH
/// -A PHRASE -x PRIV -X PHRASE -n CONTEXT] (v3); -t seconds and -r retries.
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        var words = new List<string>();
        // A two-character dash-letter token takes the next argument as its value. Anything else
        // stays a positional word, including a negative number such as -5, whose second character
        // is not a letter. A repeated option keeps its last value.
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].Length == 2 && args[i][0] == '-' && char.IsLetter(args[i][1]) && i + 1 < args.Length)
                options[args[i]] = args[++i];
            else
                words.Add(args[i]);
        }
        // && binds tighter than ||, so this asks for at least three words, and five for set (set
        // HOST:PORT OID i 42).
        if (words.Count < 3 || words[0] == "set" && words.Count < 5)
        {
            Console.Error.WriteLine("usage: get|walk|set HOST:PORT OID [i NUMBER|s TEXT] (-c COMMUNITY | -u USER [-l noAuthNoPriv|authNoPriv|authPriv] [-a MD5|SHA|SHA256 -A PHRASE] [-x DES|TripleDES|AES128|AES192|AES256 -X PHRASE] [-n CONTEXT]) [-t SECONDS] [-r RETRIES]");
            return 2;
        }

        string Option(string name, string fallback) => options.TryGetValue(name, out var value) ? value : fallback;
        // The level, auth and privacy names are parsed ignoring case, so authPriv matches
        // AuthPriv. A name the enum lacks makes Enum.Parse throw.
        SnmpContext context = options.ContainsKey("-u")
            ? new SnmpContextV3(new SnmpUser(Option("-u", "")), new SnmpContextName(Option("-n", "")),
                Enum.Parse<SecurityLevel_Values>(Option("-l", "noAuthNoPriv"), true),
                new SnmpAuth(Option("-A", ""), Enum.Parse<AuthType_Values>(Option("-a", "Any"), true)),
                new SnmpPriv(Option("-X", ""), Enum.Parse<PrivacyType_Values>(Option("-x", "None"), true)))
            : new SnmpContextV1(new SnmpCommunity(Option("-c", "public")));
        var sendToOptions = new SnmpSendToOptions(new SnmpTimeout(TimeSpan.FromSeconds(double.Parse(Option("-t", "1")))), SnmpRetry.Create(int.Parse(Option("-r", "1"))));
        // IPEndPoint.Parse takes an IP address literal, not a host name; without :PORT the port is
        // 0.
        var endPoint = IPEndPoint.Parse(words[1]);
        var oid = Oid.Create(words[2]);

        await using var provider = new ServiceCollection().UseSnmp().BuildServiceProvider();
        var client = provider.GetRequiredService<ISnmpClient>();
        var converter = provider.GetRequiredService<IBerValueConverter>();
        void Print(PduTagSingle pdu)
        {
            if (pdu.ErrorStatus != ErrorStatus.noError)
            {
                Console.WriteLine($"{pdu.Oid} error status {pdu.ErrorStatus}");
                return;
            }
            // Text is printed in preference to the number; when both are null the value prints as
            // null.
            var (text, number) = converter.AsValueForExpression(pdu.Value);
            Console.WriteLine($"{pdu.Oid} = {text ?? number?.ToString() ?? "null"}");
        }

        switch (words[0])
        {
            case "get":
                var get = await client.Get(new GetParm(endPoint, context, oid, sendToOptions), CancellationToken.None);
                if (get is GetResult.Ok getOk)
                    Print(getOk.PduTag);
                if (get is GetResult.UnexpectedResponse.WithErrorStatus getError)
                    Print(getError.PduTag);
                Console.WriteLine(get.GetType().Name);
                return get is GetResult.Ok ? 0 : 1;
            case "walk":
                var walk = await client.Walk(new WalkParm(endPoint, context, oid, sendToOptions), CancellationToken.None);
                if (walk is WalkResult.Ok walkOk)
                    foreach (var pdu in walkOk.PduTags)
                        Print(pdu);
                Console.WriteLine(walk is WalkResult.Fail.ExceptionError walkError ? $"ExceptionError {walkError.Exception.Message}" : walk.GetType().Name);
                return walk is WalkResult.Ok ? 0 : 1;
            case "set":
                // Any type letter other than i sends words[4] as a string.
                var value = OidValue.Create(words[3] == "i" ? MsgBuilder.CreateInteger(int.Parse(words[4])) : MsgBuilder.CreateString(words[4]));
                var set = await client.Set(new SetParm(endPoint, context, new VarBind(oid, value), sendToOptions), CancellationToken.None);
                if (set is SetResult.Ok setOk)
                    Print(setOk.PduTag);
                Console.WriteLine(set is SetResult.Fail.ExceptionError setError ? $"ExceptionError {setError.Exception.Message}" : set.GetType().Name);
                return set is SetResult.Ok ? 0 : 1;
            default:
                Console.Error.WriteLine($"unknown command {words[0]}");
                return 2;
        }
    }
}
