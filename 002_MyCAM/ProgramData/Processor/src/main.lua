-- Post-processor: Processor\src\main.lua, run by Send.
-- Milling: the program sets ListOfPreforms, ProjectName, Side, ProfileWidth, ProfileHeight,
-- ProfileLength and the machine settings (OffsetX, OffsetY, OffsetZ, LengthTable, YSure, ZSure).
-- The script returns the G-code; every '#' becomes a line number (N10, N20...).
-- List of cuts: the program sets ListOfBars and myMethods. The script writes one line a cut,
-- fields separated by semicolons, to the file the user chooses:
--   bar;profile;bar length;cut code;cut length;angle left;angle right
-- (the lines the Import script reads back in its list of cuts mode).

local Clearance = 5 -- mm above the surface, along the tool, where plunges start

local function Num(value)
    return string.format("%.3f", value)
end

local function WriteListOfCuts()
    local path = myMethods:SaveFileDialog("ListOfCuts.csv")
    if path == nil or path == "" then
        return
    end
    local file = io.open(path, "w")
    file:write("bar;profile;bar length;cut code;cut length;angle left;angle right\n")
    for i = 0, ListOfBars.Count - 1 do
        local bar = ListOfBars[i]
        for j = 0, bar.ListOfCuts.Count - 1 do
            local cut = bar.ListOfCuts[j]
            file:write(table.concat({ i + 1, bar.Profile, Num(bar.Length), cut.Code, Num(cut.Length),
                Num(cut.LeftAng), Num(cut.RightAng) }, ";") .. "\n")
        end
    end
    file:close()
end

-- Table coordinates of a path point (x, y) of the preform at a depth along the tool, placed as
-- the program's collision check does: the path's Y turns with the preform angle into Y and Z.
local function Position(preform, x, y, depth)
    local a = math.rad(preform:GetParameter("Angle", 0))
    local px = preform:GetParameter("X", 0)
    if preform.IsRightSide then
        px = LengthTable - px
    end
    local tx = px + x + OffsetX
    local ty = preform:GetParameter("Y", 0) + y * math.cos(-a) - depth * math.sin(a) + OffsetY
    local tz = preform:GetParameter("Z", 0) + y * math.sin(-a) - depth * math.cos(a) + OffsetZ
    return tx, ty, tz
end

local function XYZ(tx, ty, tz)
    return "X" .. Num(tx) .. " Y" .. Num(ty) .. " Z" .. Num(tz)
end

-- The preform's path as points; arcs are split into steps of at most 5 degrees, so the code is
-- right at any preform angle.
local function PathPoints(preform)
    local points = {}
    for _, g in ipairs(preform:GetGObjects()) do
        local last = points[#points]
        if tostring(g.myType) == "Arc" and last ~= nil then
            local a0 = math.atan2(last.y - g.J, last.x - g.I)
            local sweep = math.atan2(g.Y - g.J, g.X - g.I) - a0
            local r = math.sqrt((last.x - g.I) ^ 2 + (last.y - g.J) ^ 2)
            if g.IsClockWise and sweep >= 0 then
                sweep = sweep - 2 * math.pi
            elseif not g.IsClockWise and sweep <= 0 then
                sweep = sweep + 2 * math.pi
            end
            local n = math.ceil(math.abs(sweep) / math.rad(5))
            for k = 1, n do
                local a = a0 + sweep * k / n
                points[#points + 1] = { x = g.I + r * math.cos(a), y = g.J + r * math.sin(a) }
            end
        elseif last == nil or last.x ~= g.X or last.y ~= g.Y then
            points[#points + 1] = { x = g.X, y = g.Y }
        end
    end
    return points
end

local function WritePreform(out, preform)
    local name = string.gsub(tostring(preform.Name), "[#()]", "")
    local tool = preform.myTool
    if tool == nil or tool.Tool == nil then
        out[#out + 1] = "(" .. name .. ": no tool)"
        return
    end
    local points = PathPoints(preform)
    if #points == 0 then
        return
    end
    -- Passes: Steps equal passes down to Depth, then one pass for each layer.
    local depth = preform:GetParameter("Depth", 0)
    local steps = math.max(1, math.floor(preform:GetParameter("Steps", 1)))
    local depths = {}
    for k = 1, steps do
        depths[#depths + 1] = depth * k / steps
    end
    for _, layer in ipairs(preform.ListOfLayers) do
        depths[#depths + 1] = layer.Distance + layer.Depth
    end

    out[#out + 1] = "(" .. name .. ": " .. string.gsub(tostring(tool.Tool.Name), "[#()]", "") .. ")"
    if preform.StopBefore then out[#out + 1] = "# M0" end
    out[#out + 1] = "# G0 Z" .. Num(ZSure)
    out[#out + 1] = "# G0 Y" .. Num(YSure)
    out[#out + 1] = "# T" .. tool.Tool.Id .. " M6"
    out[#out + 1] = "# G0 A" .. Num(preform:GetParameter("Angle", 0))
    out[#out + 1] = "# S" .. string.format("%.0f", tool.RPM) .. (tool.IsClockWise and " M3" or " M4")
    if tool.AirSwitch then out[#out + 1] = "# M7" end
    if tool.OilSwitch then out[#out + 1] = "# M8" end
    local first = points[1]
    local last = points[#points]
    local fx, fy = Position(preform, first.x, first.y, -Clearance)
    out[#out + 1] = "# G0 X" .. Num(fx) .. " Y" .. Num(fy)
    for _, d in ipairs(depths) do
        out[#out + 1] = "# G0 " .. XYZ(Position(preform, first.x, first.y, -Clearance))
        out[#out + 1] = "# G1 " .. XYZ(Position(preform, first.x, first.y, d)) .. " F" .. Num(tool.InsertSpeed)
        for k = 2, #points do
            local line = "# G1 " .. XYZ(Position(preform, points[k].x, points[k].y, d))
            if k == 2 then line = line .. " F" .. Num(tool.CutSpeed) end
            out[#out + 1] = line
        end
        out[#out + 1] = "# G0 " .. XYZ(Position(preform, last.x, last.y, -Clearance))
    end
    out[#out + 1] = "# G0 Z" .. Num(ZSure)
    if tool.AirSwitch or tool.OilSwitch then out[#out + 1] = "# M9" end
    if preform.StopAfter then out[#out + 1] = "# M0" end
end

local function WriteMilling()
    local out = {
        "%",
        "(" .. string.gsub(tostring(ProjectName), "[#()]", "") .. ")",
        "(Profile " .. Num(ProfileWidth) .. " x " .. Num(ProfileHeight) .. " x " .. Num(ProfileLength) .. ")",
        "# G90 G21",
    }
    for _, preform in ipairs(ListOfPreforms) do
        WritePreform(out, preform)
    end
    out[#out + 1] = "# M5"
    out[#out + 1] = "# G0 Z" .. Num(ZSure)
    out[#out + 1] = "# M30"
    out[#out + 1] = "%"
    return table.concat(out, "\n") .. "\n"
end

if ListOfBars ~= nil then
    WriteListOfCuts()
    return
end
return WriteMilling()
