// Stand-in for the CpuClrNet45 library, which cannot be had here: CpuId().GetName() gives the
// processor's brand string, read with the CPUID instruction (leaves 0x80000002-0x80000004).
using System;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using System.Text;

namespace CpuClrNet45
{
    public class CpuId
    {
        public string GetName()
        {
            // Other processors have no CPUID: Windows names them in PROCESSOR_IDENTIFIER, else the
            // architecture is all that is known.
            if (!X86Base.IsSupported)
                return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
                    ?? RuntimeInformation.ProcessArchitecture.ToString();
            if ((uint)X86Base.CpuId(unchecked((int)0x80000000), 0).Eax < 0x80000004)
                return string.Empty;

            var brand = new byte[48];
            for (int leaf = 0; leaf < 3; leaf++)
            {
                var (eax, ebx, ecx, edx) = X86Base.CpuId(unchecked((int)0x80000002) + leaf, 0);
                int at = leaf * 16;
                BitConverter.TryWriteBytes(brand.AsSpan(at), eax);
                BitConverter.TryWriteBytes(brand.AsSpan(at + 4), ebx);
                BitConverter.TryWriteBytes(brand.AsSpan(at + 8), ecx);
                BitConverter.TryWriteBytes(brand.AsSpan(at + 12), edx);
            }
            return Encoding.ASCII.GetString(brand).TrimEnd('\0').Trim();
        }
    }
}
