-- Open-format reader: Import\src\main.lua.
-- Reads a CSV file with fields separated by semicolons (';') and '.' as decimal point. Lines whose
-- fields do not fit (empty lines, headers) are skipped.
-- List of cuts (the program sets ListOfBars and myMethods): the file the user chooses holds
--   bar;profile;bar length;cut code;cut length;angle left;angle right[;quantity]
-- Lines with the same bar number go into the same new bar; quantity (default 1) repeats the cut.
-- Milling (Open file, then Read code: the program sets FileName, Code, LeftView and myMethods):
-- of the lines whose first field is Code, it reads
--   code;profile;width;height;length[;thickness]
--   code;operation;type;x;y;z;angle;depth[;name=value...]
-- into the left view, after clearing its preforms. type is Circle, Rectangle, KeySlot, Slot, Hole
-- or SideMilling; the name=value fields give the type's parameters (Diameter, Width, Height,
-- Length, Rotation, MaDiameter, MiDiameter, Steps). The tool is chosen with AutomaticToolSelection.

local function Split(line)
    local fields = {}
    for field in (line .. ";"):gmatch("([^;]*);") do
        fields[#fields + 1] = field:match("^%s*(.-)%s*$")
    end
    return fields
end

local function Num(text, default)
    return tonumber(text or "") or default
end

local function ReadListOfCuts()
    local path = myMethods:OpenFileDialog()
    if path == nil or path == "" then
        return
    end
    local bars = {}
    for line in io.lines(path) do
        local f = Split(line)
        local number = Num(f[1], nil)
        if number ~= nil and #f >= 7 and Num(f[3], nil) ~= nil and Num(f[5], nil) ~= nil then
            local bar = bars[number]
            if bar == nil then
                bar = myMethods:CreateBar()
                bar.Profile = f[2]
                bar.Length = Num(f[3], 0)
                ListOfBars:Add(bar)
                bars[number] = bar
            end
            for q = 1, Num(f[8], 1) do
                local cut = myMethods:CreateCut()
                cut.Code = f[4]
                cut.Length = Num(f[5], 0)
                cut.LeftAng = Num(f[6], 90)
                cut.RightAng = Num(f[7], 90)
                bar.ListOfCuts:Add(cut)
            end
            bar:Refresh()
        end
    end
    myMethods:Refresh()
end

local Types = { Circle = true, Rectangle = true, KeySlot = true, Slot = true, Hole = true, SideMilling = true }

local function ReadOperation(view, f)
    if not Types[f[3]] then
        print("ErrUnknown type: " .. tostring(f[3]))
        return
    end
    local type = myMethods:GetTypeOfPreform(f[3])
    -- Shape parameters first, then Angle, Depth, Steps, X, Y, Z, as the program orders them.
    local params = myMethods:CreateListOfParameters()
    local steps = 1
    for i = 9, #f do
        local name, value = f[i]:match("^(%w+)%s*=%s*(.+)$")
        if name == "Steps" then
            steps = Num(value, 1)
        elseif name ~= nil then
            params = myMethods:AddParameter(params, name, Num(value, 0))
        end
    end
    params = myMethods:AddParameter(params, "Angle", Num(f[7], 0))
    params = myMethods:AddParameter(params, "Depth", Num(f[8], 0))
    params = myMethods:AddParameter(params, "Steps", steps)
    params = myMethods:AddParameter(params, "X", Num(f[4], 0))
    params = myMethods:AddParameter(params, "Y", Num(f[5], 0))
    params = myMethods:AddParameter(params, "Z", Num(f[6], 0))
    local tool = myMethods:AutomaticToolSelection(type, params)
    myMethods:CreatePreform(view, type, params, tool, myMethods:CreateListOfLayers())
end

local function ReadMillingData()
    local view = LeftView
    view:ClearPreforms()
    for line in io.lines(FileName) do
        local f = Split(line)
        if f[1] == Code and f[2] == "profile" then
            myMethods:CreateProfile(view, Num(f[3], 0), Num(f[4], 0), Num(f[5], 0), Num(f[6], 2))
        elseif f[1] == Code and f[2] == "operation" then
            ReadOperation(view, f)
        end
    end
end

if ListOfBars ~= nil then
    ReadListOfCuts()
else
    ReadMillingData()
end
