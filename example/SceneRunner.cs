// The start: plays a scene script through the engine stand-in's loop, doing what the editor and
// the engine do for the game's scripts. The README lists the commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// Lines of script are run in turn against a scene shared between calls: edit commands build
/// objects, and other commands drive input, calls and time. The script names objects and variables,
/// and paths reach into their components and members by reflection. Errors are counted per line and
/// do not stop the script.
/// </summary>
public class SceneRunner
{
    /// <summary>
    /// ResolveType searches these assemblies in order, so the game's assembly wins over the one
    /// that holds GameObject when both have an exact full-name match.
    /// </summary>
    static readonly Assembly[] Assemblies = { typeof(GameInstance).Assembly, typeof(GameObject).Assembly };
    /// <summary>
    /// Covers public and non-public, instance and static members, so scripts can reach private
    /// serialized fields, private methods and non-public constructors.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Script names to objects. Add fills it and refuses duplicates, while find overwrites an
    /// entry; a destroyed entry stays here and Find looks past it.
    /// </summary>
    readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// Values made by "new", reached in paths as $NAME; the key is stored without the $.
    /// </summary>
    readonly Dictionary<string, object> variables = new Dictionary<string, object>();
    /// <summary>
    /// Objects made by "object" that are still inactive and waiting for the next non-edit command;
    /// "active NAME false" takes one out so it never wakes.
    /// </summary>
    readonly List<GameObject> loading = new List<GameObject>();
    /// <summary>
    /// These commands only build the scene; any other command first wakes the pending objects, so a
    /// run of edit lines behaves like editor authoring before play.
    /// </summary>
    static readonly string[] EditCommands = { "object", "prefab", "add", "set", "pos", "active", "new" };
    readonly TextWriter output;
    /// <summary>
    /// Kept as a field, 1-based, so the error message in Run can cite the failing line.
    /// </summary>
    int lineNumber;

    /// <summary>
    /// Main turns any nonzero count into exit code 1.
    /// </summary>
    public int Errors { get; private set; }

    public SceneRunner(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>An object the script made; once it is destroyed, a live one of that name that replaced it (a respawned character), if any.</summary>
    /// <summary>An object the script named, while it lives in the scene; else a live object of that name (one the game made or
    /// put in its place, active or not); else the script's object (a prefab, or a destroyed one).</summary>
    public GameObject Find(string name)
    {
        objects.TryGetValue(name, out var go);
        // Unity's bool test is false for a destroyed object, so it falls through to the scene
        // search; prefab assets also fall through, so a clone of that name in the scene is
        // preferred.
        if (go && !IsAsset(go))
            return go;
        // Tries active objects by name, then every object including inactive ones, then the
        // script's own entry (a prefab or destroyed object); the result is null when all three
        // fail.
        return GameObject.Find(name) ?? UnityEngine.Object.FindObjectsOfType<GameObject>(true).FirstOrDefault(g => g.name == name) ?? go;
    }

    static bool IsAsset(GameObject go)
    {
        // An object counts as an asset if it or any ancestor is flagged isPrefabAsset, so children
        // of a prefab are skipped by Find too.
        for (var t = go.transform; t != null; t = t.parent)
            if (t.gameObject.isPrefabAsset)
                return true;
        return false;
    }

    /// <summary>Plays the script from a clean scene; the engine's log is written as it comes.</summary>
    public void Run(string script)
    {
        // All script state is cleared along with the engine loop, so one runner can play several
        // scripts without names leaking between them.
        EngineLoop.Reset();
        objects.Clear();
        variables.Clear();
        loading.Clear();
        // Plain logs are written as they are; others get their type first, e.g. "Warning: text".
        Application.LogCallback log = (message, stack, type) => output.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
        Application.logMessageReceived += log;
        try
        {
            // A '\r' left by CRLF line endings is removed by the Trim below.
            var lines = script.Split('\n');
            for (lineNumber = 1; lineNumber <= lines.Length; lineNumber++)
            {
                var line = lines[lineNumber - 1].Trim();
                // Blank lines and lines starting with # are skipped without waking pending
                // objects.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    var tokens = Tokenize(line);
                    // Example: "object A", "add A Foo", "run 1" wakes A, with Foo already added,
                    // just before the run step.
                    if (!EditCommands.Contains(tokens[0]))
                        LoadScene();
                    Execute(tokens);
                }
                catch (Exception e)
                {
                    // Constructors and methods called through reflection wrap what they throw;
                    // unwrapping reports the game's own message.
                    if (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    // Only this line fails; the loop goes on with the next line.
                    Errors++;
                    output.WriteLine($"line {lineNumber}: {e.Message}");
                }
            }
        }
        finally
        {
            // Removing the handler in finally keeps a later Run from writing each log message
            // twice.
            Application.logMessageReceived -= log;
        }
    }

    /// <summary>Objects made by the script wake up together, with their fields set, as a loaded scene does.</summary>
    void LoadScene()
    {
        // The queue is emptied before any object wakes, so it starts empty for the commands that
        // follow.
        var pending = loading.ToArray();
        loading.Clear();
        // Children of waking objects are only marked active first, so each tree wakes with its root
        // and an Awake that hides a child keeps it hidden.
        foreach (var go in pending.OrderBy(g => g.transform.parent && pending.Contains(g.transform.parent.gameObject) ? 0 : 1))
            go.SetActive(true);
    }

    /// <summary>
    /// Splits on whitespace, except that a quoted token keeps its spaces and its quotes, and an
    /// unquoted token keeps spaces inside () or []; e.g. set A.T.v (1, 2, 3) gives three tokens,
    /// the last one "(1, 2, 3)".
    /// </summary>
    static List<string> Tokenize(string line)
    {
        var tokens = new List<string>();
        int i = 0;
        while (i < line.Length)
        {
            if (char.IsWhiteSpace(line[i]))
            {
                i++;
                continue;
            }

            if (line[i] == '"')
            {
                // Quotes have no escape: the token ends at the next quote, and a line with an
                // opening quote but no closing one throws.
                int end = line.IndexOf('"', i + 1);
                if (end < 0)
                    throw new FormatException("unclosed quote");
                // The quotes stay on the token so Convert can recognise a quoted string and strip
                // them.
                tokens.Add(line.Substring(i, end - i + 1));
                i = end + 1;
                continue;
            }

            int start = i;
            int depth = 0;
            // Whitespace ends the token only when every bracket opened so far is closed.
            while (i < line.Length && (depth > 0 || !char.IsWhiteSpace(line[i])))
            {
                if (line[i] == '(' || line[i] == '[')
                    depth++;
                else if (line[i] == ')' || line[i] == ']')
                    depth--;
                i++;
            }

            tokens.Add(line.Substring(start, i - start));
        }

        return tokens;
    }

    void Execute(List<string> t)
    {
        // A missing argument throws a FormatException that names the command, and Run reports it
        // for the line.
        string Arg(int i) => i < t.Count ? t[i] : throw new FormatException($"'{t[0]}' needs more arguments");
        switch (t[0])
        {
            case "object":
            {
                // object NAME [PARENT]: the object is made inactive and queued to wake on the next
                // non-edit command; the parent is attached with worldPositionStays false.
                var go = new GameObject(Arg(1));
                go.SetActive(false);
                loading.Add(go);
                if (t.Count > 2)
                    go.transform.SetParent(Object(Arg(2)).transform, false);

                Add(go);
                break;
            }
            case "prefab":
            {
                // prefab NAME [KEY]: the object is flagged as an asset and never queued; with a
                // KEY it is also registered with Addressables under that key.
                var go = new GameObject(Arg(1)) { isPrefabAsset = true };
                Add(go);
                if (t.Count > 2)
                    Addressables.Register(Arg(2), go);
                break;
            }
            case "add":
                Object(Arg(1)).AddComponent(ResolveType(Arg(2)));
                break;
            case "set":
            {
                // set PATH VALUE: the member part of the path may be dotted, and SetMember walks
                // it.
                var (target, member) = Member(Arg(1));
                // A GameObject's layer may be given by its name, as the editor shows it.
                bool layerName = target is GameObject && member == "layer" && !char.IsDigit(Arg(2)[0]);
                // Example: "set A.layer UI" stores LayerMask.NameToLayer("UI"), while "set A.layer
                // 5" goes through Convert as an int.
                SetMember(target, member, layerName ? LayerMask.NameToLayer(Arg(2)) : Convert(Arg(2), MemberType(target, member), target));
                break;
            }
            case "pos":
                // The remaining tokens are joined with commas, so "pos A 1 2 3" becomes "1,2,3"
                // for the Vector3 parser, which sets the world position.
                Object(Arg(1)).transform.position = (Vector3)Convert(string.Join(",", t.Skip(2)), typeof(Vector3), null);
                break;
            case "active":
            {
                var go = Object(Arg(1));
                // The Remove call always runs. For a queued object, false only dequeues it so it
                // stays asleep; true dequeues it and wakes it now, ahead of the rest.
                if (loading.Remove(go) && !bool.Parse(Arg(2)))
                    break;
                go.SetActive(bool.Parse(Arg(2)));
                break;
            }
            case "new":
            {
                var type = ResolveType(Arg(2));
                var args = t.Skip(3).ToArray();
                // A value type with no arguments is default-constructed, which needs no
                // constructor lookup.
                if (type.IsValueType && args.Length == 0)
                {
                    // A serialized struct: its fields are then set one by one.
                    variables[Arg(1)] = Activator.CreateInstance(type);
                    break;
                }

                // Takes the first constructor with exactly as many parameters as there are
                // arguments, or one whose last parameter is params; optional parameters are not
                // counted here.
                var ctor = type.GetConstructors(Members).FirstOrDefault(c => c.GetParameters().Length == args.Length || c.GetParameters().LastOrDefault()?.IsDefined(typeof(ParamArrayAttribute)) == true)
                    ?? throw new MissingMemberException($"no constructor of {type.Name} with {args.Length} arguments");
                variables[Arg(1)] = ctor.Invoke(Arguments(ctor.GetParameters(), args));
                break;
            }
            case "player":
            {
                // player NAME [TYPE]: unlike object, this is never queued; the given type is cast
                // to PlayerController, so it must derive from it.
                var go = new GameObject(Arg(1));
                Add(go);
                var controller = (PlayerController)go.AddComponent(t.Count > 2 ? ResolveType(Arg(2)) : typeof(PlayerController));
                // Started at once, as a joining player is: the GameInstance assigns the controller
                // and the gamemode spawns its character, named NAMECharacter.
                HawkNetworking.HawkNetworkManager.DefaultInstance.NetworkSpawn(go);
                // The spawned character, if there is one, is registered under its own object name.
                if (controller.GetPlayerCharacter())
                    Add(controller.GetPlayerCharacter().gameObject);
                break;
            }
            case "find":
            {
                // An object the game made (a clone, a spawn), named NAME from here on.
                var name = t.Count > 2 ? Arg(2).Trim('"') : Arg(1);
                // Only active objects are found, and an existing entry of that name is
                // overwritten.
                objects[Arg(1)] = GameObject.Find(name) ?? throw new ArgumentException($"no active object '{name}'");
                break;
            }
            case "press":
                // press, release and axis act on Rewired player 0.
                Rewired.ReInput.players.GetPlayer(0).SetButton(Arg(1), true);
                break;
            case "release":
                Rewired.ReInput.players.GetPlayer(0).SetButton(Arg(1), false);
                break;
            case "axis":
                Rewired.ReInput.players.GetPlayer(0).SetAxis(Arg(1), float.Parse(Arg(2), CultureInfo.InvariantCulture));
                break;
            case "controller":
                Rewired.ReInput.players.GetPlayer(0).controllers.SetLastActiveController((Rewired.ControllerType)Enum.Parse(typeof(Rewired.ControllerType), Arg(1)));
                break;
            case "mouse":
                // mouse BUTTON BOOL sets that button's held state; pointer X Y sets the screen
                // position with z 0.
                Input.SetMouseButton(int.Parse(Arg(1)), bool.Parse(Arg(2)));
                break;
            case "pointer":
                Input.mousePosition = new Vector3(float.Parse(Arg(1), CultureInfo.InvariantCulture), float.Parse(Arg(2), CultureInfo.InvariantCulture), 0f);
                break;
            case "click":
                // Calls the Button's onClick listeners directly, with no pointer events involved.
                Object(Arg(1)).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                break;
            case "select":
                // With no argument the current selection is cleared.
                EventSystemOf().SetSelectedGameObject(t.Count > 1 ? Object(Arg(1)) : null);
                break;
            case "call":
            {
                // TYPE.METHOD when the first part names no object: a static method.
                string path = Arg(1), owner = path.Split('.')[0];
                // Example: "call Util.Reset" with no object named Util is static, so Util is
                // resolved as a type and Reset is called on it.
                bool isStatic = !path.StartsWith("$") && Find(owner) == null && GameObject.Find(owner) == null;
                // For a static call everything before the last dot is the type name, so
                // "Game.Util.Reset" resolves "Game.Util".
                var (target, member) = isStatic ? (null, path.Substring(path.LastIndexOf('.') + 1)) : Member(path);
                var type = isStatic ? ResolveType(path.Substring(0, path.LastIndexOf('.'))) : target.GetType();
                var args = t.Skip(2).ToArray();
                // A method qualifies if the arguments cover every required parameter and are no
                // more than its parameter count; the one with fewest parameters wins, e.g. with
                // one argument Foo(int) beats Foo(int, bool b = false).
                var method = type.GetMethods(Members).Where(m => m.Name == member && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault()
                    ?? throw new MissingMemberException($"no method {member} with {args.Length} arguments on {type.Name}");
                var result = method.Invoke(target, Arguments(method.GetParameters(), args));
                // A returned IEnumerator is started as a coroutine on the target; results of
                // static calls and of non-MonoBehaviour targets are dropped.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
                break;
            }
            case "sounds":
                // One-shots print their attached object or position. Instances print playing,
                // stopped or made, then their attachment, a cue flag and their parameter values.
                foreach (var shot in FMODUnity.RuntimeManager.OneShots)
                    output.WriteLine($"one-shot {shot.Path} {(shot.Attached ? "on " + shot.Attached.name : "at " + shot.Position)}");
                foreach (var sound in FMODUnity.RuntimeManager.Instances)
                    output.WriteLine($"instance {sound.Path} {(sound.Playing ? "playing" : sound.Started ? "stopped" : "made")}"
                        + (sound.AttachedTo ? " on " + sound.AttachedTo.name : " at " + sound.Position) + (sound.CueTriggered ? " cued" : "") + string.Concat(sound.Parameters.Select(p => $" {p.Key}={p.Value}")));
                break;
            case "run":
                // The seconds are parsed with the invariant culture, so "0.5" reads the same in
                // any locale.
                EngineLoop.Run(float.Parse(Arg(1), CultureInfo.InvariantCulture));
                break;
            case "print":
                output.WriteLine($"{Arg(1)} = {Describe(Arg(1))}");
                break;
            default:
                throw new FormatException($"unknown command '{t[0]}'");
        }
    }

    /// <summary>
    /// A params parameter collects all remaining arguments, and a missing argument takes the
    /// parameter's default. Example: M(int a, params string[] r) called with "1" "x" "y" gets 1 and
    /// ["x", "y"].
    /// </summary>
    object[] Arguments(ParameterInfo[] parameters, string[] args)
    {
        var values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            var p = parameters[i];
            if (p.IsDefined(typeof(ParamArrayAttribute)))
            {
                var rest = args.Skip(i).Select(a => Convert(a, p.ParameterType.GetElementType(), null)).ToArray();
                // Copied into an array of the element type, so the call receives e.g. string[] and
                // not object[].
                var array = Array.CreateInstance(p.ParameterType.GetElementType(), rest.Length);
                Array.Copy(rest, array, rest.Length);
                values[i] = array;
            }
            else
                values[i] = i < args.Length ? Convert(args[i], p.ParameterType, null) : p.DefaultValue;
        }

        return values;
    }

    void Add(GameObject go)
    {
        // Keeps each name tied to one object; find is the one command that replaces an entry.
        if (objects.ContainsKey(go.name))
            throw new ArgumentException($"object '{go.name}' already exists");
        objects[go.name] = go;
    }

    EventSystem EventSystemOf()
    {
        // Creates an EventSystem object when none is current, then returns the current one.
        if (EventSystem.current == null)
            new GameObject("EventSystem").AddComponent<EventSystem>();
        return EventSystem.current;
    }

    GameObject Object(string name) => Find(name) ?? throw new ArgumentException($"unknown object '{name}'");

    /// <summary>
    /// Tries an exact full name (with namespace, and + for nested types) in each assembly, then the
    /// first top-level type with that simple name, then any type of that simple name, nested ones
    /// included.
    /// </summary>
    static Type ResolveType(string name)
    {
        foreach (var assembly in Assemblies)
        {
            var exact = assembly.GetType(name);
            if (exact != null)
                return exact;
        }

        return Assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(x => x.Name == name && !x.IsNested)
            ?? Assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(x => x.Name == name)
            ?? throw new ArgumentException($"unknown type '{name}'");
    }

    /// <summary>"obj.Type.member", "obj.Type" or "obj": the component (or object) and the member named.</summary>
    (object target, string member) Member(string path)
    {
        // "$v.a.b" gives v's value and "a.b"; "obj" gives the GameObject; "obj.m" gives the
        // GameObject and m; "obj.Type.a.b" gives obj's Type component and "a.b".
        var parts = path.Split('.');
        if (parts[0].StartsWith("$"))
        {
            var value = variables.TryGetValue(parts[0].Substring(1), out var v) ? v : throw new ArgumentException($"unknown variable '{parts[0]}'");
            return (value, parts.Length > 1 ? string.Join(".", parts.Skip(1)) : null);
        }

        var go = Object(parts[0]);
        if (parts.Length == 1)
            return (go, null);
        if (parts.Length == 2)
            return (go, parts[1]);
        var type = ResolveType(parts[1]);
        var component = go.GetComponent(type) ?? throw new ArgumentException($"'{parts[0]}' has no {parts[1]}");
        return (component, string.Join(".", parts.Skip(2)));
    }

    static MemberInfo FindMember(Type type, string name)
    {
        // Walks up the base types one level at a time, so a private field declared in a base class
        // is still found; at each level a field wins over a property.
        for (var t = type; t != null; t = t.BaseType)
        {
            var m = (MemberInfo)t.GetField(name, Members | BindingFlags.DeclaredOnly) ?? t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
            if (m != null)
                return m;
        }

        // The message says field even when a property was searched for too.
        throw new MissingMemberException($"{type.Name} has no field '{name}'");
    }

    static Type MemberType(object target, string name)
    {
        // For "stats.health", target.stats is read first and then the type of health on that value
        // is returned.
        int dot = name.LastIndexOf('.');
        if (dot >= 0)
        {
            target = GetMember(target, name.Substring(0, dot));
            name = name.Substring(dot + 1);
        }

        var m = FindMember(target.GetType(), name);
        return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
    }

    static void SetMember(object target, string name, object value)
    {
        int dot = name.LastIndexOf('.');
        if (dot >= 0)
        {
            // The last segment is set on whatever object GetMember returns for the prefix.
            target = GetMember(target, name.Substring(0, dot));
            name = name.Substring(dot + 1);
        }

        var m = FindMember(target.GetType(), name);
        if (m is FieldInfo f)
            f.SetValue(target, value);
        else
            ((PropertyInfo)m).SetValue(target, value);
    }

    static object GetMember(object target, string name)
    {
        int dot = name.LastIndexOf('.');
        if (dot >= 0)
        {
            // Resolves from the right: "a.b.c" first reads "a.b", which reads "a", and then reads
            // c.
            target = GetMember(target, name.Substring(0, dot));
            name = name.Substring(dot + 1);
        }

        // On a list a numeric segment is an index, e.g. "items.2" gives items[2].
        if (target is IList list && int.TryParse(name, out int index))
            return list[index];
        var m = FindMember(target.GetType(), name);
        return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
    }

    object Convert(string text, Type type, object context)
    {
        // The literal null gives null whatever the target type is.
        if (text == "null")
            return null;
        if (text.StartsWith("\"") && text.EndsWith("\"") && text.Length >= 2)
            text = text.Substring(1, text.Length - 2);
        // The delegate and Type checks come before $ and @, so their text is read as a method path
        // or a type name.
        if (typeof(Delegate).IsAssignableFrom(type))
            return MakeDelegate(text.TrimStart('@'), type);
        if (type == typeof(Type))
            return ResolveType(text);
        // A $ path gives the variable itself, or a member read from it.
        if (text.StartsWith("$"))
        {
            var (target, member) = Member(text);
            return member == null ? target : GetMember(target, member);
        }

        if (text.StartsWith("@"))
        {
            var (target, member) = Member(text.Substring(1));
            // "@Obj" gives the object, "@Obj.Type" gives that component, and "@$v.m" gives a
            // member value.
            var value = member == null ? target : target is GameObject g ? g.GetComponent(ResolveType(member)) : GetMember(target, member);
            // A GameObject given for a component-typed member is swapped for its component of that
            // type, e.g. "@Ball" for a Rigidbody field gives Ball's Rigidbody.
            return value is GameObject vg && typeof(Component).IsAssignableFrom(type) ? vg.GetComponent(type) : value;
        }

        if (type == typeof(string))
            return text;
        if (type.IsEnum)
            return Enum.Parse(type, text.Replace('|', ','), true);
        if (type == typeof(bool))
            return bool.Parse(text);
        if (type.IsPrimitive)
            return System.Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
        if (type.IsArray || type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(IList<>)))
        {
            var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var inner = text.Trim('[', ']').Trim();
            // Items are separated by semicolons and converted one by one, e.g. "[1; 2; 3]"; "[]"
            // gives an empty collection.
            var items = inner.Length == 0 ? new string[0] : inner.Split(';').Select(s => Convert(s.Trim(), element, context)).ToArray();
            if (type.IsArray)
            {
                var array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(items[i], i);
                return array;
            }

            // For IList<T> a List<T> is created, since an interface cannot be instantiated.
            var list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(element) : type);
            foreach (var item in items)
                list.Add(item);
            return list;
        }

        // Types with a string constructor are built from the text, except Unity objects.
        if (type.GetConstructor(new[] { typeof(string) }) != null && !typeof(Object).IsAssignableFrom(type))
            return Activator.CreateInstance(type, text);
        var implicitFromString = type.GetMethod("op_Implicit", new[] { typeof(string) });
        if (implicitFromString != null)
            return implicitFromString.Invoke(null, new object[] { text });
        // Comma-separated floats, with the parentheses optional. A Quaternion takes Euler degrees,
        // a Color's alpha defaults to 1 and Vector2Int truncates.
        var numbers = text.Trim('(', ')').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        if (type == typeof(Vector3))
            return new Vector3(numbers[0], numbers[1], numbers[2]);
        if (type == typeof(Vector2))
            return new Vector2(numbers[0], numbers[1]);
        if (type == typeof(Vector2Int))
            return new Vector2Int((int)numbers[0], (int)numbers[1]);
        if (type == typeof(Quaternion))
            return Quaternion.Euler(numbers[0], numbers[1], numbers[2]);
        if (type == typeof(Color))
            return new Color(numbers[0], numbers[1], numbers[2], numbers.Length > 3 ? numbers[3] : 1f);
        throw new FormatException($"can't read '{text}' as {type.Name}");
    }

    /// <summary>"obj.Type.Method", "$var.Method" or "Type.StaticMethod" as a callback of the given type.</summary>
    Delegate MakeDelegate(string path, Type delegateType)
    {
        // METHOD(ARG): the call takes ARG, given here as the editor keeps it for a persistent call.
        string bound = null;
        // open > 0 needs a name before the parenthesis. "Door.Door.Open(true)" gives the bound
        // argument "true" and the path "Door.Door.Open".
        int open = path.IndexOf('(');
        if (open > 0 && path.EndsWith(")"))
        {
            bound = path.Substring(open + 1, path.Length - open - 2);
            path = path.Substring(0, open);
        }

        int dot = path.LastIndexOf('.');
        string owner = path.Substring(0, dot), name = path.Substring(dot + 1);
        var invokeParameters = delegateType.GetMethod("Invoke").GetParameters();
        // A bound call needs a method of exactly one parameter; otherwise the method must match
        // the delegate's parameter count.
        int count = bound == null ? invokeParameters.Length : 1;
        object target = null;
        Type type;
        // An owner that starts with $ or whose first part names an object gives an instance
        // target; otherwise the owner is a type name and only static methods match.
        if (owner.StartsWith("$") || Find(owner.Split('.')[0]) != null)
        {
            var (t, member) = Member(owner);
            target = member == null ? t : t is GameObject g ? g.GetComponent(ResolveType(member)) : GetMember(t, member);
            type = target.GetType();
        }
        else
            type = ResolveType(owner);
        // Only the name, the parameter count and static or instance are compared; the first match
        // wins.
        var method = type.GetMethods(Members).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count && m.IsStatic == (target == null))
            ?? throw new MissingMemberException($"no method {name} on {type.Name} for {delegateType.Name}");
        if (bound != null)
        {
            var argumentType = method.GetParameters()[0].ParameterType;
            // The lambda takes the delegate's parameters but ignores them, calling the method with
            // the converted constant, e.g. a UnityAction<int> that always calls Open(true).
            var call = Expression.Call(target == null ? null : Expression.Constant(target), method, Expression.Constant(Convert(bound, argumentType, null), argumentType));
            return Expression.Lambda(delegateType, call, invokeParameters.Select(p => Expression.Parameter(p.ParameterType))).Compile();
        }

        // Without a bound argument the method is bound directly, either static or closed over the
        // target.
        return target == null ? Delegate.CreateDelegate(delegateType, method) : Delegate.CreateDelegate(delegateType, target, method);
    }

    string Describe(string path)
    {
        // A bare unknown name prints "none" rather than failing, so print can test whether an
        // object exists.
        if (!path.Contains('.') && !path.StartsWith("$") && Find(path) == null && GameObject.Find(path) == null)
            return "none";
        var (target, member) = Member(path);
        if (member == null)
        {
            if (!(target is GameObject go))
                return Format(target);
            var children = go.transform.Cast<Transform>().Select(c => c.name);
            // For an object: activeInHierarchy, world position and the names of its direct
            // children only.
            return $"active={go.activeInHierarchy} position={go.transform.position} children=[{string.Join("; ", children)}]";
        }

        if (target is GameObject)
            return member == "position" ? ((GameObject)target).transform.position.ToString() : Format(((GameObject)target).GetComponent(ResolveType(member)));
        return Format(GetMember(target, member));
    }

    static string Format(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            // A destroyed Unity object prints null, like a real null.
            case Object o when !o:
                return "null";
            case Object o:
                return string.IsNullOrEmpty(o.name) ? $"({o.GetType().Name})" : o.name;
            // Strings come before IEnumerable so they print as text and not as a list of
            // characters.
            case string s:
                return s;
            case IEnumerable e:
                return "[" + string.Join("; ", e.Cast<object>().Select(Format)) + "]";
            case IFormattable f when value.GetType().IsPrimitive:
                // The invariant culture keeps e.g. 0.5 from printing as 0,5.
                return f.ToString(null, CultureInfo.InvariantCulture);
            default:
                var type = value.GetType();
                // Non-enum types in the global namespace that do not declare ToString themselves
                // print their instance fields, e.g. {hp=3, name=Bob}.
                if (type.Namespace == null && !type.IsEnum && type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != type)
                    return "{" + string.Join(", ", type.GetFields(Members & ~BindingFlags.Static).Select(f => $"{f.Name}={Format(f.GetValue(value))}")) + "}";
                return value.ToString();
        }
    }
}
