// MethodDecorator.Fody yerine geçen küçük dokuyucu (NuGet burada sunmuyor). IMethodDecorator uygulayan bir
// öznitelik taşıyan her metodu sarar: özniteliği oluşturur, Init(this ya da null, metod, argümanlar) ve
// OnEntry() çağırır; gövde normal dönerse OnExit(), hata atarsa OnException(ex) çağırıp hatayı yeniden atar.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    private const string DecoratorInterface = "MethodDecorator.Fody.Interfaces.IMethodDecorator";

    public override IEnumerable<string> GetAssembliesForScanning() => Enumerable.Empty<string>();

    public override void Execute()
    {
        var corlib = ModuleDefinition.TypeSystem.Object.Resolve().Module;
        var getMethodFromHandle = ModuleDefinition.ImportReference(corlib.GetType("System.Reflection.MethodBase").Methods
            .First(m => m.Name == "GetMethodFromHandle" && m.Parameters.Count == 2));
        var exceptionType = ModuleDefinition.ImportReference(corlib.GetType("System.Exception"));

        // Only attributes placed on methods are checked here, so a decorator declared at module or
        // assembly level, which MethodDecorator.Fody also accepts, is not woven by this stub.
        foreach (var method in ModuleDefinition.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
        {
            foreach (var attribute in method.CustomAttributes.ToList())
            {
                var decorator = attribute.AttributeType.Resolve().Interfaces.FirstOrDefault(i => i.InterfaceType.FullName == DecoratorInterface);
                if (decorator != null)
                {
                    Decorate(method, attribute, decorator.InterfaceType.Resolve(), getMethodFromHandle, exceptionType);
                }
            }
        }
    }

    private void Decorate(MethodDefinition method, CustomAttribute attribute, TypeDefinition decoratorType, MethodReference getMethodFromHandle, TypeReference exceptionType)
    {
        MethodReference Member(string name) => ModuleDefinition.ImportReference(decoratorType.Methods.First(m => m.Name == name));

        var body = method.Body;
        body.SimplifyMacros();
        var il = body.GetILProcessor();
        var decorator = new VariableDefinition(attribute.AttributeType);
        var exception = new VariableDefinition(exceptionType);
        body.Variables.Add(decorator);
        body.Variables.Add(exception);
        VariableDefinition result = null;
        if (method.ReturnType.MetadataType != MetadataType.Void)
        {
            result = new VariableDefinition(method.ReturnType);
            body.Variables.Add(result);
        }

        // Gövdedeki her ret, dönüş değerini saklayıp korumalı bölgeden OnExit'e çıkar
        var exit = il.Create(OpCodes.Ldloc, decorator);
        foreach (var ret in body.Instructions.Where(i => i.OpCode == OpCodes.Ret).ToList())
        {
            if (result == null)
            {
                ret.OpCode = OpCodes.Leave;
                ret.Operand = exit;
            }
            else
            {
                ret.OpCode = OpCodes.Stloc;
                ret.Operand = result;
                il.InsertAfter(ret, il.Create(OpCodes.Leave, exit));
            }
        }

        var tryStart = body.Instructions.First();
        var prologue = new List<Instruction>
        {
            il.Create(OpCodes.Newobj, attribute.Constructor),
            il.Create(OpCodes.Stloc, decorator),
            il.Create(OpCodes.Ldloc, decorator),
            method.IsStatic ? il.Create(OpCodes.Ldnull) : il.Create(OpCodes.Ldarg_0),
            il.Create(OpCodes.Ldtoken, method),
            il.Create(OpCodes.Ldtoken, method.DeclaringType),
            il.Create(OpCodes.Call, getMethodFromHandle),
            il.Create(OpCodes.Ldc_I4, method.Parameters.Count),
            il.Create(OpCodes.Newarr, ModuleDefinition.TypeSystem.Object)
        };
        foreach (var parameter in method.Parameters)
        {
            prologue.Add(il.Create(OpCodes.Dup));
            prologue.Add(il.Create(OpCodes.Ldc_I4, parameter.Index));
            prologue.Add(il.Create(OpCodes.Ldarg, parameter));
            if (parameter.ParameterType.IsValueType || parameter.ParameterType.IsGenericParameter)
            {
                prologue.Add(il.Create(OpCodes.Box, parameter.ParameterType));
            }
            prologue.Add(il.Create(OpCodes.Stelem_Ref));
        }
        prologue.Add(il.Create(OpCodes.Callvirt, Member("Init")));
        prologue.Add(il.Create(OpCodes.Ldloc, decorator));
        prologue.Add(il.Create(OpCodes.Callvirt, Member("OnEntry")));
        foreach (var instruction in prologue)
        {
            il.InsertBefore(tryStart, instruction);
        }

        var catchStart = il.Create(OpCodes.Stloc, exception);
        il.Append(catchStart);
        il.Append(il.Create(OpCodes.Ldloc, decorator));
        il.Append(il.Create(OpCodes.Ldloc, exception));
        il.Append(il.Create(OpCodes.Callvirt, Member("OnException")));
        il.Append(il.Create(OpCodes.Rethrow));
        il.Append(exit);
        il.Append(il.Create(OpCodes.Callvirt, Member("OnExit")));
        if (result != null)
        {
            il.Append(il.Create(OpCodes.Ldloc, result));
        }
        il.Append(il.Create(OpCodes.Ret));

        body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Catch)
        {
            TryStart = tryStart,
            TryEnd = catchStart,
            HandlerStart = catchStart,
            HandlerEnd = exit,
            CatchType = exceptionType
        });
        body.InitLocals = true;
        body.OptimizeMacros();
    }
}
