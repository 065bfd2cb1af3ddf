// This project's stand-in for LibreHardwareMonitorLib, which is not served here: the members of the
// hardware tree that PelreNix's CpuTemperatureReader walks. No sensor driver is reachable here, so a
// Computer opens with no hardware and every walk finds no sensors.
using System;
using System.Collections.Generic;

namespace LibreHardwareMonitor.Hardware;

public enum HardwareType
{
    Motherboard
}

public enum SensorType
{
    Temperature
}

public interface IVisitor
{
    void VisitComputer(IComputer computer);
    void VisitHardware(IHardware hardware);
    void VisitSensor(ISensor sensor);
    void VisitParameter(IParameter parameter);
}

public interface IElement
{
    void Accept(IVisitor visitor);
    void Traverse(IVisitor visitor);
}

public interface IComputer : IElement
{
    IList<IHardware> Hardware { get; }
}

public interface IHardware : IElement
{
    string Name { get; }
    HardwareType HardwareType { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
}

public interface ISensor : IElement
{
    string Name { get; }
    SensorType SensorType { get; }
    float? Value { get; }
}

public interface IParameter : IElement
{
}

public class Computer : IComputer
{
    private readonly List<IHardware> _hardware = new();
    private bool _open;

    public bool IsCpuEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }

    public IList<IHardware> Hardware => _open ? _hardware.AsReadOnly() : Array.Empty<IHardware>();

    /// <summary>Opens the enabled device groups. No device can be probed here, so none are added.</summary>
    public void Open()
    {
        _hardware.Clear();
        _open = true;
    }

    public void Close()
    {
        _hardware.Clear();
        _open = false;
    }

    public void Accept(IVisitor visitor)
    {
        ArgumentNullException.ThrowIfNull(visitor);
        visitor.VisitComputer(this);
    }

    public void Traverse(IVisitor visitor)
    {
        foreach (var hardware in Hardware)
            hardware.Accept(visitor);
    }
}
