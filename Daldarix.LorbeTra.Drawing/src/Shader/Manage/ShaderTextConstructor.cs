/*
 * Turns a library of HLSL functions into vertex, pixel and compute shader source for a sequence of
 * fragment calls. Once a device exists, it preprocesses an embedded effect file with macros for
 * the configured shader profiles and parses the function and variable declarations. It also
 * records which functions and global variables each function body references. Each build then
 * gathers the fragments' dependencies transitively and copies their source text out of the
 * preprocessed listing in dependency order. Finally it emits an entry point whose parameters come
 * from the fragments' semantic arguments and whose body calls each fragment in sequence.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
	#region Namespaces

    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Reflection;
    using System.Collections.Generic;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Types.MetaData;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Graphics.Framework;    
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using Daldarix.LorbeTra.Drawing.Shader.Parser;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
    using Daldarix.ObjectPanarchy.Panarchy;

    #endregion

    public class ShaderTextConstructor : IShaderTextConstructor
	{
        #region Constructors

        /// <summary>
        /// The constructor subscribes to device creation before checking for a current device.
        /// Initialization therefore runs now if a device already exists, or later when one is
        /// created. HandleInitialize's guard keeps it from parsing twice.
        /// </summary>
        public ShaderTextConstructor(IContext context, IGlobalDrawingSettings globalDrawingSettings, IDeviceManager deviceManager, IDeviceContext deviceContext)
        {
            this.context = context;
            this.globalDrawingSettings = globalDrawingSettings;

            deviceContext.DeviceCreatedEvent += deviceManager_DeviceCreated;

            if(deviceContext.Device != null)
            {
                HandleInitialize();    
            }
        }

        #endregion

        #region IShaderTextConstructor Members

        /// <summary>
        /// The sequence is stored on the context's GeneratedShader, then vertex and pixel text are
        /// built independently from it; the method always returns true.
        /// </summary>
        public bool GenerateShader(ShaderFunctionSequence shaderFunctionSequence, IDeviceContext deviceContext, out string vertexShaderText, out string pixelShaderText)
        {
            GeneratedShader generatedShader = context.Get<GeneratedShader>();

            generatedShader.SelfFunctionSequence = shaderFunctionSequence;

            vertexShaderText = BuildVertexShaderText(shaderFunctionSequence, deviceContext.GlobalDrawingSettings.ForceDisableCentroidSampling);
            pixelShaderText  = BuildPixelShaderText (shaderFunctionSequence, deviceContext.GlobalDrawingSettings.ForceDisableCentroidSampling);

            return true;
        }

        public bool GenerateComputeShader(ShaderFunctionSequence shaderFunctionSequence, IDeviceContext deviceContext, out string computeShaderText)
        {
            computeShaderText = BuildComputeShaderText(shaderFunctionSequence, deviceContext.GlobalDrawingSettings.ForceDisableCentroidSampling);

            return true;
        }

        #endregion

        #region Private functions

        private string BuildVertexShaderText(ShaderFunctionSequence functionSequence, bool disableCentroid)
        {
            return BuildShaderText(functionSequence, ShaderConstantMap.ShaderTypeEnum.Vertex, disableCentroid);
        }

        private string BuildPixelShaderText(ShaderFunctionSequence functionSequence, bool disableCentroid)
        {
            return BuildShaderText(functionSequence, ShaderConstantMap.ShaderTypeEnum.Pixel, disableCentroid);
        }

        private string BuildComputeShaderText(ShaderFunctionSequence functionSequence, bool disableCentroid)
        {
            return BuildShaderText(functionSequence, ShaderConstantMap.ShaderTypeEnum.Compute, disableCentroid);
        }

        /// <summary>
        /// HLSL needs declarations before use, so the output order matters: global definitions,
        /// needed global variables, helper functions with dependencies first, fragment functions,
        /// then the generated entry point.
        /// </summary>
        private string BuildShaderText(ShaderFunctionSequence functionSequence, ShaderConstantMap.ShaderTypeEnum shaderType, bool disableCentroid)
        {
            int i = 0, j = 0;
            StringBuilder sb = new StringBuilder(1024);

            // Write out global definitions - apply to/can be called by anything
            sb.AppendLine(globalDefsShaderListing);

            // Start writing out shader functions and variable dependencies
            List<FragmentInvocation> frag = (shaderType == ShaderConstantMap.ShaderTypeEnum.Pixel) ? functionSequence.psFragments :((shaderType == ShaderConstantMap.ShaderTypeEnum.Vertex) ? functionSequence.vsFragments : functionSequence.csFragments);

            // Centroid use is cleared on the FragmentInvocation objects themselves. The change
            // stays on the sequence after this call and affects any later build from it.
            if(disableCentroid == true)
            {
                foreach(FragmentInvocation f in frag)
                {
                    f.UseCentroidSemantics = false;
                }
            }
            
            // Build a unique listing of the variables needed by the shader graph and the functions it calls..

            LinkedList<string> vars_needed = new LinkedList<string>();
            LinkedList<string> funcs_needed = new LinkedList<string>();

            // The first pass collects, without duplicates, the global variables passed as fragment
            // arguments and each fragment function's direct dependencies. Arguments that are not
            // parsed global names, such as literals, are ignored.
            foreach(FragmentInvocation f in frag)
            {
                if (f.FragmentArguments != null)
                {
                    foreach (string s2 in f.FragmentArguments)
                    {
                        if (shaderParser.Variables.ContainsKey(s2))
                        {
                            if (!vars_needed.Contains(s2))
                                vars_needed.AddLast(s2);
                        }
                    }
                }

                // The dictionary indexer is used directly, so a fragment name missing from the
                // parsed listing throws KeyNotFoundException here.
                HlslFunction func = shaderParser.Functions[f.FragmentName];

                foreach(string s in func.DependentFunctions)
                {
                    if(funcs_needed.Contains(s) == false)
                    {
                        funcs_needed.AddLast(s);
                    }                    
                }

                foreach(string s in func.DependentVariables)
                {
                    if(vars_needed.Contains(s) == false)
                    {
                        vars_needed.AddLast(s);
                    }
                }
            }


            // The list is walked while it grows, so dependencies of dependencies are visited as
            // well. A dependency that is already present is moved to the end, after every function
            // that needs it. Example: the fragment needs B and A, and A calls B. The list starts
            // as [B, A]; visiting A moves B to give [A, B], and the reversed output writes B
            // before A.
            for (LinkedListNode<string> ll = funcs_needed.First; ll != null; ll = ll.Next)
            {
                HlslFunction f = shaderParser.Functions[ll.Value];

                foreach (string s in f.DependentFunctions)
                {
                    // We need functions to be written out in dependent order, from least dependent on down, avoiding multiple copies...
                    if (funcs_needed.Contains(s) == false)
                    {
                        funcs_needed.AddLast(s);
                    }
                    else
                    {
                        funcs_needed.Remove(s);
                        funcs_needed.AddLast(s);
                    }
                }

                foreach (string s in f.DependentVariables)
                {
                    if (vars_needed.Contains(s) == false)
                    {
                        vars_needed.AddLast(s);
                    }
                }
            }
       
            // Write out variable declarations..
            foreach(string s in vars_needed)
            {
                // Each declaration is copied verbatim from the preprocessed listing, in the order
                // it was first found.
                BuildVariableDeclaration(s, sb);
            }

            // Write out the needed functions in dependency order
            foreach (string s in funcs_needed.Reverse())
            {
                // Writing in reverse puts the most-depended-on functions first, following the
                // ordering built in the walk above.
                BuildShaderFragmentBody(s, sb);

            }
             
            // Write out the invocation bodies themselves..
            List<string> fnargs = new List<string>();
            List<string> fninvokes = new List<string>();
            List<string> varbls = new List<string>();

            // Each fragment adds its call line plus any new entry-point parameters or locals. Its
            // own function body is written only at its first occurrence, and only if it was not
            // already written as another function's dependency.
            for(i = 0; i < frag.Count; i++)
            {
                CheckShaderFunctionUniformArgumentCountMatchup(frag[i].FragmentName, frag[i].FragmentArguments);

                BuildShaderFragmentInvokation(frag[i], fnargs, fninvokes, varbls, shaderType == ShaderConstantMap.ShaderTypeEnum.Vertex);

                bool existsearlier = false;

                for (j = 0; j < i; j++)
                {
                    if (frag[j].FragmentName == frag[i].FragmentName)
                    {
                        existsearlier = true;
                    }
                }
                
                if (existsearlier == false && funcs_needed.Contains(frag[i].FragmentName) == false)
                {
                    BuildShaderFragmentBody(frag[i].FragmentName, sb);
                }
            }

            // Write out the outer function bodies..
            if (shaderType == ShaderConstantMap.ShaderTypeEnum.Vertex)
            {
                sb.AppendLine("void VertexShaderMain (");
            }
            else if (shaderType == ShaderConstantMap.ShaderTypeEnum.Pixel)
            {
                sb.AppendLine("void PixelShaderMain (");
            }
            else if (shaderType == ShaderConstantMap.ShaderTypeEnum.Compute)
            {
                // The compute entry point gets a fixed thread group size of 32 x 32 x 1.
                sb.AppendLine("[numthreads(32, 32, 1)]\nvoid ComputeShaderMain (");
            }

            // Sorting with SemanticArgumentComparison puts inputs before outputs and orders known
            // semantics by their label index.
            fnargs.Sort(new Comparison<string>(delegate(string arga, string argb)
            {
                return (SemanticArgumentComparison(arga, argb));
            }));

            for (i = 0; i < fnargs.Count; i++)
            {
                sb.Append("\t" + fnargs[i]);
                // A comma follows every parameter except the last.
                if (i < fnargs.Count - 1)
                {
                    sb.Append(",");
                }

                sb.Append("\n");
            }

            sb.Append("\t\t)\n{\n");

            // Locals for custom-semantic outputs are declared before any call that uses them.
            for (i = 0; i < varbls.Count; i++)
            {
                sb.Append("\t" + varbls[i] + "\n");
            }

            sb.Append("\n");

            for (i = 0; i < fninvokes.Count; i++)
            {
                sb.Append("\t" + fninvokes[i] + "\n");
            }

            sb.Append("}\n\n");

            return sb.ToString();
        }

        /// <summary>
        /// Orders two entry-point parameter strings by score, lower first: 1 for an SV_ semantic, 6
        /// for a leading out, and 3 for ending in POSITION. Example: an input at COLOR0 scores 0,
        /// an input at POSITION 3, an output at COLOR0 6, and an output at SV_POSITION 10, giving
        /// that order.
        /// </summary>
        private int SemanticArgumentComparison(string arga, string argb)
        {
            int a = 0;

            if (arga.Contains("SV_")) // SV_POSITION SV_TARGET
            {
                a++;
            }

            if (arga.StartsWith("out")) // out float4 : COLOR0;
            {
                a += 6;
            }

            if (arga.ToUpperInvariant().EndsWith("POSITION"))
            {
                a += 3;
            }

            int b = 0;

            if (argb.Contains("SV_")) // SV_POSITION SV_TARGET
            {
                b++;
            }

            if (argb.StartsWith("out")) // out float4 : COLOR0;
            {
                b += 6;
            }

            if (argb.ToUpperInvariant().EndsWith("POSITION"))
            {
                b += 3;
            }

            if (a < b)
            {
                return (-1);
            }
            else if (a > b)
            {
                return (1);
            }

            // On equal scores, the text two characters past the last colon is taken, which skips
            // the ': ' separator. The _centroid suffix is dropped so centroid and plain forms
            // compare alike. Example: 'float4 s_color0_centroid : COLOR0_centroid' yields COLOR0.
            string mod_a = arga.Substring(arga.LastIndexOf(':') + 2).Replace("_centroid", "");
            string mod_b = argb.Substring(argb.LastIndexOf(':') + 2).Replace("_centroid", "");

            int aindex = -1, bindex = -1;

            HlslSemantics semantica_a, semanticb_a;

            // When both strings parse as HlslSemantics, each LabelAttribute text is read as an
            // integer index and the lower index sorts first. A missing label leaves -1 and falls
            // through to the text comparison. A non-numeric label reads as 0, because int.TryParse
            // writes 0 on failure.
            if ((Enum.TryParse<HlslSemantics>(mod_a, out semantica_a) == true) &&
                (Enum.TryParse<HlslSemantics>(mod_b, out semanticb_a) == true))
            {
                string chafield_a = semantica_a.ToString();
                object[] objs_a = semantica_a.GetType().GetField(chafield_a).GetCustomAttributes(typeof(LabelAttribute), false);

                if (objs_a.Length > 0)
                {
                    int.TryParse(((LabelAttribute)objs_a[0]).Label, out aindex);
                }

                chafield_a = semanticb_a.ToString();
                objs_a = semanticb_a.GetType().GetField(chafield_a).GetCustomAttributes(typeof(LabelAttribute), false);

                if (objs_a.Length > 0)
                {
                    int.TryParse(((LabelAttribute)objs_a[0]).Label, out bindex);
                }

                if (aindex != -1 && bindex != -1)
                {
                    if (aindex <= bindex)
                    {
                        return (-1);
                    }
                    else
                    {
                        return (1);
                    }
                }
            }
            // The fallback compares the text after the last space, using culture-sensitive string
            // ordering. For strings built by BuildShaderFragmentInvokation, that text is the
            // semantic token, e.g. COLOR0 against TEXCOORD1.
            string aname = arga.Substring(arga.LastIndexOf(' ')).Trim();
            string bname = argb.Substring(argb.LastIndexOf(' ')).Trim();

            return (aname.CompareTo(bname));
        }

        /// <summary>
        /// Appends one call line, such as 'Name( s_color0, myVar );', to functioninvokes.
        /// Non-uniform arguments with a known semantic become entry-point parameters, and
        /// custom-semantic outputs become entry-point locals. Uniform arguments are filled from
        /// FragmentArguments in order. The three lists are shared across all fragments of one
        /// build, so each entry is added only if not already present.
        /// </summary>
        private void BuildShaderFragmentInvokation(FragmentInvocation p, List<string> functionargs, List<string> functioninvokes, List<string> variabledecls, bool vertexshader)
        {
            // Lookup the function body for the given fragment invokation to build a complete expression listing..
            HlslFunction func = FindShaderFunction(p.FragmentName);

            // An unknown fragment name adds nothing, so no call line is emitted for it.
            if (func == null) // Function does not exist!
            {
                return;
            }

            string s = func.Name + "( ";

            // Counts the uniform arguments consumed so far; the n-th uniform parameter takes
            // FragmentArguments[n].
            int uniform_edge = 0;

            for (int i = 0; i < func.Arguments.Count; i++)
            {
                HlslArgument arg = func.Arguments[i];

                if (arg.Uniform == false) // merel a bound variable
                {
                    switch (arg.PassType)
                    {
                        case HlslPassType.In: // Function input argument
                            if (arg.Semantic.SemanticType != HlslSemantics.Custom) // Hook into known built-in semantic
                            {
                                // Example: an input whose type prints as float4, at semantic
                                // COLOR0 without centroid, becomes 'float4 s_color0 : COLOR0', and
                                // the call passes s_color0. With centroid, both the name and the
                                // semantic get a _centroid suffix.
                                string argument = arg.Type.ToString() +  " " + GetKnownSemanticVariableName(arg.Semantic.SemanticType, arg.PassType, p.UseCentroidSemantics) + " : " + arg.Semantic.SemanticType.ToString() + ((p.UseCentroidSemantics == true) ? "_centroid" : "");
                                bool exists = false;
                                // The exact string match lets two fragments reading the same
                                // semantic share one parameter, while differing centroid flags
                                // produce two.
                                for (int j = 0; j < functionargs.Count; j++)
                                {
                                    if (functionargs[j] == argument)
                                    {
                                        exists = true;
                                    }
                                }
                                if (exists == false)
                                {
                                    functionargs.Add(argument);
                                }
                                s += GetKnownSemanticVariableName(arg.Semantic.SemanticType, arg.PassType, p.UseCentroidSemantics);
                            }
                            else // Custom semantic name
                            {
                                // A custom semantic passes its custom name directly and adds no
                                // parameter. That name must be visible at the call, for example a
                                // global or a local declared for an earlier custom output.
                                s += arg.Semantic.CustomName;
                            }
                            break;
                        case HlslPassType.InOut: // Pass by reference any modifications..
                            // InOut arguments pass the semantic's text and declare nothing.
                            s += arg.Semantic?.ToString();
                            break;
                        case HlslPassType.Out: // Function output argument
                            if (arg.Semantic.SemanticType != HlslSemantics.Custom) // Hook into known built-in semantic
                            {
                                // This mirrors the input case, but the parameter is prefixed with
                                // the pass type's HLSL keyword and its name carries the out
                                // marker, e.g. sout_color0.
                                string argument = HlslArgument.PassTypeToHlslString(arg.PassType) + " " + arg.Type.ToString() +  " " + GetKnownSemanticVariableName(arg.Semantic.SemanticType, arg.PassType, p.UseCentroidSemantics) + " : " + arg.Semantic.SemanticType.ToString() + ((p.UseCentroidSemantics == true) ? "_centroid" : "");
                                bool exists = false;
                                for (int j = 0; j < functionargs.Count; j++)
                                {
                                    if (functionargs[j] == argument)
                                    {
                                        exists = true;
                                    }
                                }
                                if (exists == false)
                                {
                                    functionargs.Add(argument);
                                }
                                s += GetKnownSemanticVariableName(arg.Semantic.SemanticType, arg.PassType, p.UseCentroidSemantics);
                            }
                            else // Custom semantic name.. :|
                            {
                                // A custom output declares a local in the entry point, named by
                                // the semantic text, so later fragments can read it under that
                                // same custom name.
                                string arg2 = arg.Type.ToString() + " " + arg.Semantic?.ToString() + ";";
                                bool exists = false;
                                for (int j = 0; j < variabledecls.Count; j++)
                                {
                                    if (variabledecls[j] == arg2)
                                    {
                                        exists = true;
                                    }
                                }
                                if (exists == false)
                                {
                                    variabledecls.Add(arg2);
                                }
                                s += arg.Semantic?.ToString();
                            }
                            break;
                    }
                }
                else // its a uniform argument
                {
                    // A supplied argument is consumed only while any remain; otherwise nothing is
                    // written for this uniform.
                    if ((p.FragmentArguments != null) && (p.FragmentArguments.Length > uniform_edge))
                    {
                        s += p.FragmentArguments[uniform_edge];
                        uniform_edge++;
                    }
                }

                // A separator follows every argument except the last.
                if (i < func.Arguments.Count - 1)
                    s += ", ";
            }

            s += ");";

            functioninvokes.Add(s);
        }

        /// <summary>
        /// Builds the name of the entry-point parameter bound to a known semantic. It concatenates
        /// s, then out for outputs, an underscore, the lowercase semantic, then _centroid if
        /// requested. Example: output COLOR0 with centroid gives sout_color0_centroid.
        /// </summary>
        String GetKnownSemanticVariableName(HlslSemantics semantic, HlslPassType passtype, Boolean centroid)
        {
            return "s" + ((passtype == HlslPassType.Out) ? "out" : "") + "_" + semantic.ToString().ToLowerInvariant() + ((centroid == true) ? "_centroid" : "");
        }

        /// <summary>
        /// A name not in the parsed listing returns null instead of throwing.
        /// </summary>
        private HlslFunction FindShaderFunction(string func)
        {
            if (shaderParser.Functions.ContainsKey(func))
            {
                return shaderParser.Functions[func];
            }

            return (null);
        }

        HlslVariable FindShaderVariable(string var)
        {
            if (shaderParser.Variables.ContainsKey(var))
            {
                return shaderParser.Variables[var];
            }

            return (null);
        }

        /// <summary>
        /// A function's source is copied from the preprocessed listing using the parser's inclusive
        /// start and end offsets. For example, start 100 and end 149 copy 50 characters. Unknown
        /// names write nothing.
        /// </summary>
        private void BuildShaderFragmentBody(string fragmentname, StringBuilder builder)
        {
            HlslFunction func = FindShaderFunction(fragmentname);

            if (func != null)
            {
                string fragbody = completeShaderListing.Substring(func.StartPosition, func.EndPosition - func.StartPosition + 1);
                builder.AppendLine(fragbody);
            }
        }

        /// <summary>
        /// A global variable declaration is copied with the same inclusive offsets.
        /// </summary>
        private void BuildVariableDeclaration(string variablename, StringBuilder builder)
        {
            HlslVariable var = FindShaderVariable(variablename);

            if (var != null)
            {
                string fragbody = completeShaderListing.Substring(var.StartPosition, var.EndPosition - var.StartPosition + 1);
                builder.AppendLine(fragbody);
            }
        }

        private void CheckShaderFunctionUniformArgumentCountMatchup(string funcname, string[] arguments)
        {
            HlslFunction func = FindShaderFunction(funcname);

            if (func == null) return;

            int i = 0;

            for (int j = 0; j < func.Arguments.Count; j++)
            {
                if (func.Arguments[j].Uniform == true)
                    i++;
            }
        }

        /// <summary>
        /// The device creation event defers to HandleInitialize, which does nothing once the parser
        /// exists.
        /// </summary>
        private void deviceManager_DeviceCreated(object sender, DeviceEventArgs eventArgs)
        {
            HandleInitialize();
        }

        /// <summary>
        /// Runs once, keyed on shaderParser being null. Profile strings come from the global
        /// settings, and the compute profile stays empty unless compute shaders are enabled.
        /// </summary>
        private void HandleInitialize()
        {
            if (shaderParser == null)
            {
                var start = FrameworkTimer.GetTime();

                vs_ver = globalDrawingSettings.VertexShaderVersion;
                ps_ver = globalDrawingSettings.PixelShaderVersion;
                cs_ver = (globalDrawingSettings.EnableComputeShaders == true) ? globalDrawingSettings.ComputeShaderVersion : "";

                ConsoleOutput.Verbose("Using Vertex Shader Profile: " + vs_ver);

                ConsoleOutput.Verbose("Using Pixel Shader Profile: " + ps_ver);

                if (globalDrawingSettings.EnableComputeShaders == true)
                {
                    ConsoleOutput.Verbose("Using Compute Shader Profile: ", cs_ver);

                }

                Assembly executingAssembly = Assembly.GetExecutingAssembly();

                // The effect source is read from a resource embedded in this assembly, under this
                // exact name.
                Stream stream = executingAssembly.GetManifestResourceStream("Daldarix.LorbeTra.Drawing.Shader.FX.allshaders.fx");

                // Ten macros go to the HLSL preprocessor: the three profile strings, plus 0/1
                // flags chosen by shader model and the compute setting. The effect's conditional
                // blocks select code by these flags.
                defs = new SharpDX.Direct3D.ShaderMacro[10];

                defs[0].Name = "vs_ver"; defs[0].Definition = vs_ver;
                defs[1].Name = "ps_ver"; defs[1].Definition = ps_ver;

                defs[2].Name = "VS_3"; defs[2].Definition = (globalDrawingSettings.IsShaderModel4() == true) ? "1" : "0";
                defs[3].Name = "PS_3"; defs[3].Definition = (globalDrawingSettings.IsShaderModel4() == true) ? "1" : "0";
                defs[4].Name = "VS_4"; defs[4].Definition = (globalDrawingSettings.IsShaderModel4() == true) ? "1" : "0";
                defs[5].Name = "PS_4"; defs[5].Definition = (globalDrawingSettings.IsShaderModel4() == true) ? "1" : "0";
                defs[6].Name = "VS_5"; defs[6].Definition = (globalDrawingSettings.IsShaderModel5() == true) ? "1" : "0";
                defs[7].Name = "PS_5"; defs[7].Definition = (globalDrawingSettings.IsShaderModel5() == true) ? "1" : "0";

                defs[8].Name = "cs_ver"; defs[8].Definition = cs_ver;
                defs[9].Name = "CS_5"; defs[9].Definition = (globalDrawingSettings.EnableComputeShaders == true) ? "1" : "0";

                // Resolves #include directives during preprocessing.
                includer = new ResourceInclude();

                // Here is dependency sorting...
                string shader = StreamToString(stream);

                // Preprocessing expands macros and includes, so the parser and every later offset
                // refer to this expanded text, not the raw resource.
                completeShaderListing = SharpDX.D3DCompiler.ShaderBytecode.Preprocess(shader, defs, includer);

                // ASCII encoding keeps one byte per character, so the scanner's byte offsets equal
                // the character offsets that Substring uses on completeShaderListing.
                MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(completeShaderListing));

                shaderParser = new Parser(new Scanner(ms));
                shaderParser.Parse();

                var done = FrameworkTimer.GetTime();
                var del = (float)(done - start);

                ConsoleOutput.Verbose("Time to parse shader declarations: " + del.ToString());

                // Rewinds the stream the parser read; the dependency scan then seeks to each
                // function body within it.
                ms.Seek(0, SeekOrigin.Begin);

                ComputeFunctionDependencies(shaderParser.Functions, shaderParser.Variables, ms);

                stream.Close();
            }
        }

        /// <summary>
        /// Tokenizes each function body to fill its DependentFunctions and DependentVariables. The
        /// body is read as ASCII from BodyIndexStart to BodyIndexEnd inclusive into a 0x4000-byte
        /// (16384) buffer, so a body must fit in that size. Tokens are split on whitespace,
        /// operators and punctuation. Any token equal to a parsed function or global variable name
        /// is recorded.
        /// </summary>
        private void ComputeFunctionDependencies(Dictionary<string, HlslFunction> functions, Dictionary<string, HlslVariable> variables, Stream shaderListing)
        {
            byte[] fragment;

            fragment = new byte[0x4000];

            foreach (KeyValuePair<string, HlslFunction> kvp in functions)
            {
                shaderListing.Seek(kvp.Value.BodyIndexStart, SeekOrigin.Begin);
                shaderListing.Read(fragment, 0, (kvp.Value.BodyIndexEnd - kvp.Value.BodyIndexStart + 1));

                string asciiString = Encoding.ASCII.GetString(fragment, 0, (kvp.Value.BodyIndexEnd - kvp.Value.BodyIndexStart + 1));

                string[] split = asciiString.Split(
                    new char[] { '(', ')', ' ', '\t', '\r', '\n', ';', ',', '.', '+', '-', '*', '/', '%', '=', '<', '>', '!', '&', '|', '^', '~', '?', ':', '[', ']', '{', '}' },
                    StringSplitOptions.RemoveEmptyEntries);

                // Need to grab any variable dependencies from the function parameter list..
                foreach(HlslArgument arg in kvp.Value.Arguments)
                {
                    // Parameter names that match a global variable name also count as
                    // dependencies, so that global's declaration gets emitted.
                    if(variables.ContainsKey(arg.Name) == true)
                    {
                        kvp.Value.DependentVariables.Add(arg.Name);
                    }
                }

                foreach (string identifier in split)
                {
                    string ident = identifier.Trim();

                    // Example: 'return Lerp2(a, gTint.rgb);' splits into return, Lerp2, a, gTint
                    // and rgb. Lerp2 counts if it is a parsed function, and gTint if it is a
                    // parsed global. A name that is both is recorded in both collections.
                    if (functions.ContainsKey(ident))
                    {
                        kvp.Value.DependentFunctions.Add(ident);
                    }
                    if (variables.ContainsKey(ident))
                    {
                        kvp.Value.DependentVariables.Add(ident);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole stream as ASCII text, then rewinds it to the start. The stream must be
        /// seekable with a known Length.
        /// </summary>
        public static string StreamToString(Stream stream)
        {
            byte[] bytestream;

            bytestream = new byte[stream.Length];

            stream.Read(bytestream, 0, (int)stream.Length);

            string output = Encoding.ASCII.GetString(bytestream);

            stream.Seek(0, SeekOrigin.Begin);

            return output;
        }

        #endregion

        #region Private fields

        readonly private IGlobalDrawingSettings globalDrawingSettings;

        private IContext context;

        /// <summary>
        /// Set once by HandleInitialize; null means the listing has not been parsed yet, and
        /// BuildShaderText relies on it.
        /// </summary>
        private Parser shaderParser = null;

        private ResourceInclude includer = null;

        private SharpDX.Direct3D.ShaderMacro[] defs = null;

        /// <summary>
        /// Prepended to every generated shader.
        /// </summary>
        private string globalDefsShaderListing = "";

        /// <summary>
        /// Holds the preprocessed effect text; the parsed functions' and variables' Start and End
        /// positions index into it.
        /// </summary>
        private string completeShaderListing = "";

        private string vs_ver = "";
        private string ps_ver = "";
        private string cs_ver = "";

        #endregion
    }
}
